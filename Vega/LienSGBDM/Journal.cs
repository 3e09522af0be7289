/*
 * Shows the log of a finished process in a web viewer page and can first ask the user whether to
 * open it. Four overloads turn a context, a ProgressTraitment, a ULog or a replicator reply into a
 * ULogInfo, and all of them end in the last overload, which builds the page query. The message
 * text and icon depend on whether the log holds errors, warnings or neither. The owning form can
 * be closed once the user declines or the viewer gives control back.
 */
using LoadResources;
using logger;
using RepClient;
using RepGestionBase;
using RepGestionBase.Replication;
using System.Windows.Forms;
using TemplateObjet;
using TemplateObjet.API;
using VReport;
using System;

namespace LienSGBDM
{
	public class Journal
    {
        public static void ViewJournal(ContexteMetier ContexteMetier, Form Form, bool Close = false, bool AllProcess = false, bool Question = true)
        {
            ViewJournal(SUlogInfo.GetUlogInfo(ContexteMetier.Logs), Form, Close, AllProcess, Question);
        }

        public static void ViewJournal(ProgressTraitment Traitement, Form Form, bool Close = false, bool AllProcess = false, bool Question = true)
        {
            ViewJournal(SUlogInfo.GetUlogInfo(Traitement.Logs), Form, Close, AllProcess, Question);
        }

        public static void ViewJournal(ULog Logs, Form Form, bool Close = false, bool AllProcess = false, bool Question = true)
        {
            ViewJournal(SUlogInfo.GetUlogInfo(Logs), Form, Close, AllProcess, Question);
        }

        public static void ViewJournal(RepMessage Message, Form Form, bool Close = false, bool AllProcess = false, bool Question = true)
        {
            // If StrErr is a NoReturns, its "ULogInfo" entry is shown, and nothing is shown when
            // that entry is missing. If StrErr is not a NoReturns, or anything in this block
            // throws, StrErr is read directly as a ULogInfo.
            try {
                NoReturns Retour = SerializableXml<NoReturns>.LoadFromXML(Message.StrErr);
                if (Retour != null) {
                    NoReturn RetourJournal = Retour.ReturnNoReturn("ULogInfo");
                    if (RetourJournal != null && RetourJournal.Tag != null) {
                        ViewJournal(SerializableXml<ULogInfo>.LoadFromXML(RetourJournal.Tag.ToString()), Form, Close, AllProcess, Question);
                    }
                    return;
                }
            }catch{}
            ViewJournal(SerializableXml<ULogInfo>.LoadFromXML(Message.StrErr), Form, Close, AllProcess, Question);
        }

        public static void ViewJournal(ULogInfo ULogInfo, Form Form, bool Close = false, bool AllProcess = false, bool Question = true)
        {
            // With AllProcess the query is only processid. Otherwise it is journalid, then dateid
            // zero-padded as four-digit year, two-digit month and two-digit day, then nurid when
            // NUR is 0 or more. Missing parts are left out, so without a CtxID the query starts
            // with "&dateid=".
            WebViewer LogViewer = new WebViewer(new ParamWebIU("/ijournaux", "Journaux d'application", (AllProcess ? (ULogInfo.CtxLogId != null ? "processid=" + System.Uri.EscapeDataString(ULogInfo.CtxLogId) : "") : ((ULogInfo.CtxID != null ? "journalid=" + System.Uri.EscapeDataString(ULogInfo.CtxID) : "") + (ULogInfo.Date.HasValue ? "&dateid=" + string.Format("{0:0000}-{1:00}-{2:00}", ULogInfo.Date.Value.Year, ULogInfo.Date.Value.Month, ULogInfo.Date.Value.Day) : "")) + (ULogInfo.NUR >= 0 ? "&nurid=" + ULogInfo.NUR : ""))));
            // When Close is set, closes the owner once the viewer gives control back to it.
            LogViewer.ApresParentReactive += delegate(object sender, EventArgs e) {
                if (Close) {
                    Form.Close();
                }
            };
			if(Question) {
				// Errors take precedence over warnings. For errors and warnings the default button
				// is Yes; for a clean run it is No.
				if (ULogInfo.HasErrors) {
					if (MessageBox.Show(Form, LoadPack.Translate("Le traitement demandé a provoqué des erreurs graves! Voulez-vous consulter le journal du traitement?"), LoadPack.Translate("Vérification"), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
						LogViewer.ShowOwned(Form);
					}else
					if (Close) {
						Form.Close();
					}
				} else
				if (ULogInfo.HasWarning) {
					if (MessageBox.Show(Form, LoadPack.Translate("Le traitement demandé a provoqué des alertes! Voulez-vous consulter le journal du traitement?"), LoadPack.Translate("Vérification"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
						LogViewer.ShowOwned(Form);
					}else
					if (Close) {
						Form.Close();
					}
				} else {
					if (MessageBox.Show(Form, LoadPack.Translate("Traitement terminé avec succès! Voulez-vous consulter le journal du traitement?"), LoadPack.Translate("Traitement terminé"), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
						LogViewer.ShowOwned(Form);
					}else
					if (Close) {
						Form.Close();
					}
				}
			}else{
				// Without the question the viewer opens at once, and Close only acts through the
				// handler above.
				LogViewer.ShowOwned(Form);
			}
        }
    }
}
