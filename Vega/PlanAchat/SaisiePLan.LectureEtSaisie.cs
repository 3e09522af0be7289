/*
 * Loads purchase-plan figures for the current selection on a background task, shows them in three
 * list collections, lets the user edit one row and saves that edit through the replication
 * service. RechercheDonnee_TraitmentProc reads its queries from the task context and builds empty
 * rows with _FormeListe. It then reads the entered quantity and amount, fills the rows through
 * readPlan_DatasTraitment and, when asked, fills a per-size dictionary through readgrille and
 * readtaille. _Sauvegarde compares _PA/_Qte with _SavPA/_SavQte and collects key values.
 * enregistrement_TraitmentProc sends them and enregistrement_TraitmentComplete updates the totals
 * row and the saved copies. The Next and Previous buttons step the visible filter lists the way an
 * odometer turns.
 */
using System;
using System.Collections.Generic;
using AvForm;
using System.Windows.Forms;
using RepGestionSQL;
using Listes;
using RepCommon;
using RepGestionBase;
using LienSGBDM;
using LoadResources;
using ExtractionWindow;
using GraphStat;
using logger;
using RepClient;
using TemplateObjet;
using Filters;
using IOLicence;

namespace PlanAchat
{
    public partial class SaisiePLan : VForm
    {
        #region LectureData

        /// <summary>
        /// Runs on the progress worker. ContextDatas must hold, in order: the plan query, the
        /// size-grid query, the per-size query, the flag that turns on size reading, and the
        /// entered-values query. It returns seven values: the three row collections, the size
        /// dictionary (null when the flag is false), the entered quantity and amount, and the line
        /// count from the plan reader.
        /// </summary>
        void RechercheDonnee_TraitmentProc(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
        {
            string reqplan = (string)Source.ContextDatas[0];
            string reqgrille = (string)Source.ContextDatas[1];
            string reqtaille = (string)Source.ContextDatas[2];
            bool _prise = (bool)Source.ContextDatas[3];
            string reqsaisie = (string)Source.ContextDatas[4];

            BListViewItemCollection items; 
            BListViewItemCollection items1;
            BListViewItemCollection items2;
            // The row skeletons are built first because readPlan_DatasTraitment writes into fixed
            // row and cell indices of them.
            _FormeListe(out items, out items1, out items2);
            int qte = 0;
            decimal pa = 0;
            // When _SousSaisie is set, qte and pa stay 0. The entered-rights rows then show zero,
            // and the percentages that divide by them stay blank.
            if (!_SousSaisie)
            {
                SQLReader readsaisie = new SQLReader(reqsaisie);
                readsaisie.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readsaisie_DatasTraitment);
                readsaisie.ThrowErrors = true;
                readsaisie.Execute(Source);
                if (readsaisie.ContextReturnData != null)
                {
                    // The handler stores an object array whose index 0 is the int quantity and
                    // index 1 the decimal amount, so the casts must match that order.
                    qte = (int)readsaisie.ContextReturnDatas[0];
                    pa = (decimal)readsaisie.ContextReturnDatas[1];
                }
            }

            SQLReader readPlan = new SQLReader(reqplan);
            readPlan.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readPlan_DatasTraitment);
            readPlan.ThrowErrors = true;
            // The extra arguments become readPlan's ContextDatas: indices 0-2 are the collections,
            // 3 is the entered quantity and 4 is the entered amount.
            readPlan.Execute(Source, items, items1, items2, qte, pa);

            Dictionary<int , DonneesPlan> grilletaille = null;
            // The grid query must run before the per-size query, because readtaille only fills
            // entries whose key already exists in the dictionary.
            if (_prise)
            {
                SQLReader readgrille = new SQLReader(reqgrille);
                readgrille.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readgrille_DatasTraitment);
                readgrille.ThrowErrors = true;
                readgrille.Execute(Source);
                grilletaille = (Dictionary<int , DonneesPlan>)readgrille.ContextReturnData;

                SQLReader readtaille = new SQLReader(reqtaille);
                readtaille.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readtaille_DatasTraitment);
                readtaille.ThrowErrors = true;
                readtaille.Execute(Source, grilletaille);
            }

            // readPlan.ContextReturnDatas[0] is the line count nbLignes that
            // readPlan_DatasTraitment stores as its only return element.
            Source.ContextReturnData = new object[] { items, items1,items2, grilletaille, qte, pa , readPlan.ContextReturnDatas[0]};
        }

        /// <summary>
        /// Reads exactly one row. An empty result throws UEG_Exception instead of leaving the
        /// quantity and amount at zero.
        /// </summary>
        void readsaisie_DatasTraitment(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            Reader.CancelCheck();
            if (!SqlDataResult.DataReader.Read()) throw new UEG_Exception(16777310);
            Reader.ContextReturnData = new object[] { SqlDataResult.DataReader.GetInt32(0), SqlDataResult.DataReader.GetDecimal(1) };
        }

        /// <summary>
        /// Matches each row to a grid entry through its "ordre" column and copies the quantities
        /// and amounts by column position. The positions are the same ones readPlan_DatasTraitment
        /// uses, and columns 10 and 11 are not read. Rows whose ordre is not a key of the
        /// dictionary are skipped silently.
        /// </summary>
        void readtaille_DatasTraitment(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            Dictionary<int , DonneesPlan> grilletaille = (Dictionary<int , DonneesPlan>)Reader.ContextDatas[0];
            while (SqlDataResult.DataReader.Read())
            {
                // Checking for cancellation inside the loop lets a cancel from the progress window
                // stop a long result between rows.
                Reader.CancelCheck();
                int ordre = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("ordre"));
                if (grilletaille.ContainsKey(ordre))
                {
                    grilletaille[ordre].StockDeb = SqlDataResult.DataReader.GetInt32(0);
                    grilletaille[ordre].PaDeb = SqlDataResult.DataReader.GetDecimal(1);
                    grilletaille[ordre].StockFin = SqlDataResult.DataReader.GetInt32(2);
                    grilletaille[ordre].PaFin = SqlDataResult.DataReader.GetDecimal(3);
                    grilletaille[ordre].Cde = SqlDataResult.DataReader.GetInt32(4);
                    grilletaille[ordre].PaCde = SqlDataResult.DataReader.GetDecimal(5);
                    grilletaille[ordre].Vte = SqlDataResult.DataReader.GetInt32(6);
                    grilletaille[ordre].PaVte = SqlDataResult.DataReader.GetDecimal(7);
                    grilletaille[ordre].Vts = SqlDataResult.DataReader.GetInt32(8);
                    grilletaille[ordre].PaVts = SqlDataResult.DataReader.GetDecimal(9);
                    grilletaille[ordre].StockEncours = SqlDataResult.DataReader.GetInt32(12);
                    grilletaille[ordre].PaEncours = SqlDataResult.DataReader.GetDecimal(13);
                    grilletaille[ordre].QteRestCde = SqlDataResult.DataReader.GetInt32(14);
                    grilletaille[ordre].PaRestCde = SqlDataResult.DataReader.GetDecimal(15);
                    grilletaille[ordre].Ca = SqlDataResult.DataReader.GetDecimal(16);
                    grilletaille[ordre].Remise = SqlDataResult.DataReader.GetDecimal(17);
                    grilletaille[ordre].Solde = SqlDataResult.DataReader.GetDecimal(18);
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary keyed by the int in column 1, with the size label from column 0.
        /// A repeated key makes Dictionary.Add throw ArgumentException and stops the load.
        /// </summary>
        void readgrille_DatasTraitment(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            Dictionary<int , DonneesPlan> grilletaille = new Dictionary<int , DonneesPlan>();
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                DonneesPlan donnees = new DonneesPlan();
                donnees.Taille = SqlDataResult.DataReader.GetString(0);
                grilletaille.Add(SqlDataResult.DataReader.GetInt32(1), donnees);
            }
            Reader.ContextReturnData = grilletaille;
        }

        /// <summary>
        /// Creates 13 four-cell rows in items, numbered 0 to 12 in the order added below. It also
        /// creates one seven-cell row in items1 and one in items2. Other methods depend on this
        /// order: readPlan_DatasTraitment addresses rows by index, and row 7 is both the only
        /// editable row and the totals row adjusted after a save. Cells 1-3 start as empty strings
        /// until _Affect or a percentage fills them.
        /// </summary>
        private void _FormeListe(out BListViewItemCollection items, out BListViewItemCollection items1, out BListViewItemCollection items2)
        {
            items = new BListViewItemCollection();
            BListViewItem item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Stock début");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Commandes");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Reçus + Transférés");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Ventes totales");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Ventes au rabais");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            items.Add(item);



            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Stock fin");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            // Stock fin is row 5. Its four cells get the SousTotal style so that the closing
            // balance stands out.
            item.data[0].Apparence = BListView.Styles_Item.SousTotal;
            item.data[1].Apparence = BListView.Styles_Item.SousTotal;
            item.data[2].Apparence = BListView.Styles_Item.SousTotal;
            item.data[3].Apparence = BListView.Styles_Item.SousTotal;

            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Performance");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            // The Performance row (row 6) uses the style value 2 directly instead of a named
            // Styles_Item member.
            item.data[0].Apparence = 2;
            item.data[1].Apparence = 2;
            item.data[2].Apparence = 2;
            item.data[3].Apparence = 2;
            items.Add(item);

            item = new BListViewItem(4);
            // Row 7 is the row that bListDonnee_CanEditLine allows to be edited, and the row
            // enregistrement_TraitmentComplete adjusts after a save.
            item.data[0].donnee = LoadPack.Translate("Saisie des droits aux achats");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            item.data[0].Apparence = BListView.Styles_Item.Total;
            item.data[1].Apparence = BListView.Styles_Item.Total;
            item.data[2].Apparence = BListView.Styles_Item.Total;
            item.data[3].Apparence = BListView.Styles_Item.Total;
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Reste des droits aux achats");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            item.data[0].Apparence = BListView.Styles_Item.SousTotal;
            item.data[1].Apparence = BListView.Styles_Item.SousTotal;
            item.data[2].Apparence = BListView.Styles_Item.SousTotal;
            item.data[3].Apparence = BListView.Styles_Item.SousTotal;
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Reliquat de commandes");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("% Reliquats de commandes");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            item.data[0].Apparence = BListView.Styles_Item.Calcul;
            item.data[1].Apparence = BListView.Styles_Item.Calcul;
            item.data[2].Apparence = BListView.Styles_Item.Calcul;
            item.data[3].Apparence = BListView.Styles_Item.Calcul;
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("Reçus + Transférés réalisés");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            items.Add(item);

            item = new BListViewItem(4);
            item.data[0].donnee = LoadPack.Translate("% Reçus + Transférés réalisés");
            item.data[1].donnee = "";
            item.data[2].donnee = "";
            item.data[3].donnee = "";
            item.data[0].Apparence = BListView.Styles_Item.Calcul;
            item.data[1].Apparence = BListView.Styles_Item.Calcul;
            item.data[2].Apparence = BListView.Styles_Item.Calcul;
            item.data[3].Apparence = BListView.Styles_Item.Calcul;
            items.Add(item);

            // The two seven-cell rows receive decimal values, not formatted strings, in
            // readPlan_DatasTraitment: items1 gets amounts and items2 gets ratios.
            items1 = new BListViewItemCollection();
            item = new BListViewItem(7);
            for (int i = 0; i < 7; i++ )
                item.data[i].donnee = "";
            items1.Add(item);

            items2 = new BListViewItemCollection();
            item = new BListViewItem(7);
            for (int i = 0; i < 7; i++)
                item.data[i].donnee = "";
            items2.Add(item);
        }

        /// <summary>
        /// Reads a single plan row; an empty result throws. Columns used: 0/1 start quantity and
        /// amount, 2/3 end stock, 4/5 orders, 6/7 sales, 8/9 discounted sales, 12/13 realised
        /// receipts, 14/15 remaining orders, 16-18 the three money totals, and 19 the line count.
        /// </summary>
        void readPlan_DatasTraitment(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            if (!SqlDataResult.DataReader.Read()) throw new UEG_Exception(16777310);
            BListViewItemCollection items = (BListViewItemCollection)Reader.ContextDatas[0];
            BListViewItemCollection items1 = (BListViewItemCollection)Reader.ContextDatas[1];
            BListViewItemCollection items2 = (BListViewItemCollection)Reader.ContextDatas[2];
            Reader.CancelCheck();
            int depart = SqlDataResult.DataReader.GetInt32(0);
            int stockFin = SqlDataResult.DataReader.GetInt32(2);
            int ventes = SqlDataResult.DataReader.GetInt32(6);
            int ventesRabais = SqlDataResult.DataReader.GetInt32(8);
            int qteSaisie = (int)Reader.ContextDatas[3];
            int qteReaCde = SqlDataResult.DataReader.GetInt32(12);
            int qteRestCde = SqlDataResult.DataReader.GetInt32(14);
            decimal PADep = SqlDataResult.DataReader.GetDecimal(1);
            decimal PAStockFin = SqlDataResult.DataReader.GetDecimal(3);
            decimal PAventes = SqlDataResult.DataReader.GetDecimal(7);
            decimal PAventesRabais = SqlDataResult.DataReader.GetDecimal(9);
            decimal PASaisie = (decimal)Reader.ContextDatas[4];
            decimal PARecuEnc = SqlDataResult.DataReader.GetDecimal(13);
            decimal PARecuRestCde = SqlDataResult.DataReader.GetDecimal(15);
            // Received quantity is derived from the stock balance as end plus sold minus start.
            // For example, start 100, end 80 and sold 50 give received 30. The amount is computed
            // the same way, reading column 1 again, which is the value already held in PADep.
            int recu = (stockFin + ventes) - depart;
            decimal PARecu = (PAStockFin + PAventes) - SqlDataResult.DataReader.GetDecimal(1);
            _Affect(items[0], depart, PADep);
            _Affect(items[1], SqlDataResult.DataReader.GetInt32(4), SqlDataResult.DataReader.GetDecimal(5));
            _Affect(items[2], recu, PARecu);
            _Affect(items[3], ventes, PAventes);
            _Affect(items[4], ventesRabais, PAventesRabais);
            _Affect(items[5], stockFin, PAStockFin);
            // Row 6 cell 1 is the share of sales in sales plus end stock by amount, and cell 2 the
            // same share by quantity; cell 3 stays empty. For example, sold 50 and end 80 give
            // 50/130, shown as about 38.46 % with the current culture's percent format. A zero
            // divisor leaves the cell blank.
            if (PAventes + PAStockFin != 0)
                items[6].data[1].donnee = string.Format("{0:p}", PAventes / (PAventes + PAStockFin));
            if (ventes + stockFin != 0)
                items[6].data[2].donnee = string.Format("{0:p}", (decimal)ventes / (decimal)(ventes + stockFin));
            _Affect(items[7], qteSaisie, PASaisie);
            // Remaining rights are the entered rights minus remaining orders minus realised
            // receipts. For example, entered 200, remaining 40 and realised 60 give 100, and a
            // negative result is shown as it is.
            _Affect(items[8], qteSaisie - qteRestCde - qteReaCde, PASaisie - PARecuRestCde - PARecuEnc);
            _Affect(items[9], qteRestCde, PARecuRestCde);
            // Rows 10 and 12 give remaining orders and realised receipts as a share of the entered
            // rights. Each cell is written only when its divisor is non-zero, so with nothing
            // entered the cells keep their empty strings.
            if (PASaisie != 0)
                items[10].data[1].donnee = string.Format("{0:p}", PARecuRestCde / PASaisie);
            if (qteSaisie != 0)
                items[10].data[2].donnee = string.Format("{0:p}", (decimal)qteRestCde / (decimal)qteSaisie);
            _Affect(items[11], qteReaCde, PARecuEnc);
            if (PASaisie != 0)
                items[12].data[1].donnee = string.Format("{0:p}", PARecuEnc / PASaisie);
            if (qteSaisie != 0)
                items[12].data[2].donnee = string.Format("{0:p}", (decimal)qteReaCde / (decimal)qteSaisie);
            decimal ca = SqlDataResult.DataReader.GetDecimal(16);
            decimal remise = SqlDataResult.DataReader.GetDecimal(17);
            decimal solde = SqlDataResult.DataReader.GetDecimal(18);
            int nbLignes = SqlDataResult.DataReader.GetInt32(19);

            // items1 holds, in order: the column-16 total, the column-17 total, the negated
            // column-18 total, that first total minus the sales amount, the orders amount, the
            // received amount and the end-stock amount.
            items1[0].data[0].donnee = ca;
            items1[0].data[1].donnee = remise;
            items1[0].data[2].donnee = -solde;
            items1[0].data[3].donnee = ca - PAventes;
            items1[0].data[4].donnee = SqlDataResult.DataReader.GetDecimal(5);
            items1[0].data[5].donnee = PARecu;
            items1[0].data[6].donnee = PAStockFin;

            // items2 cells 0-2 divide the first three items1 values (with the sales amount taken
            // away from the first) by the column-16 total. They are left unset when that total is
            // 0, and so are cells 3-6 below when their divisors are zero.
            if (ca != 0)
            {
                items2[0].data[0].donnee = (ca - PAventes) / ca;
                items2[0].data[1].donnee = remise / ca;
                items2[0].data[2].donnee = -solde / ca;
            }

            if (PARecu != 0)
                items2[0].data[3].donnee = ca / PARecu;

            if (ventes != 0)
                items2[0].data[4].donnee = (decimal)(depart + stockFin) / (decimal)ventes;

            if ((ventes + stockFin) != 0)
                items2[0].data[5].donnee = (decimal)ventes / (decimal)(ventes + stockFin);

            // Cell 6 is end stock over start stock. For example, 80 / 100 gives 0.8.
            if (depart != 0)
                items2[0].data[6].donnee = (decimal)stockFin / (decimal)depart;
            Reader.ContextReturnData = new object[] { nbLignes };
        }

        /// <summary>
        /// Fills cells 1-3 of a four-cell row. Cell 1 is the amount rounded to whole units with
        /// group separators, cell 2 the quantity, and cell 3 the unit average Pa/Qte rounded to the
        /// user's TailleDecimal. For example, Pa 1234.5, Qte 10 and TailleDecimal 2 give "1,234"
        /// (Math.Round rounds .5 to even), "10" and "123.45" under an en-US culture.
        /// </summary>
        private void _Affect(BListViewItem Item, decimal Qte, decimal Pa)
        {
            decimal PMP = 0;
            // A zero quantity keeps the unit average at 0 instead of dividing by zero.
            if (Qte != 0)
                PMP = Math.Round(Pa / Qte, Parametre.CurrentUser.Params.Comportement.TailleDecimal);
            
            // The amount is rounded to whole units for display only, so
            // enregistrement_TraitmentComplete later parses this rounded, group-separated text
            // back from the totals row.
            Item.data[1].donnee = string.Format("{0:n0}", Math.Round(Pa));
            Item.data[2].donnee = string.Format("{0}", Qte);
            Item.data[3].donnee = string.Format("{0:n" + Parametre.CurrentUser.Params.Comportement.TailleDecimal + "}", PMP);
        }

        #endregion

        #region ComposantContainer

        /// <summary>
        /// Background procedure started after an automatic entry; it passes the whole task to
        /// _CalculTotal.
        /// </summary>
        void lectureTotal_TraitmentProc(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
        {
            _CalculTotal(Source);
        }

        /// <summary>
        /// The reorder buttons are usable only while the list manager has focus; vUp_Click and
        /// vDown_Click also check that focus is inside Panel1.
        /// </summary>
        void _Gestionliste_Leave(object sender, EventArgs e)
        {
            vUp.Enabled = false;
            vDown.Enabled = false;
        }

        void _Gestionliste_Enter(object sender, EventArgs e)
        {
            vUp.Enabled = true;
            vDown.Enabled = true;
        }

        private void vAnnuler_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens SaisieAuto for the current entry level and plan only when the user holds either
        /// plan right. Without either right, the click does nothing.
        /// </summary>
        private void vButton1_Click(object sender, EventArgs e)
        {
            if (SGBDM.Replicateur.CurrentRights[CSTRights.DROIT_CHOIXPLAN] || SGBDM.Replicateur.CurrentRights[CSTRights.DROIT_CHOIXPLANPRISE])
            {
                SaisieAuto _Form = new SaisieAuto(_Gestionliste.NiveauSaisie, _No_EntPlan);
                _Form.ApresParentReactive += new EventHandler(saisie_ApresParentReactive);
                _Form.ShowOwned(this);
            }
        }

        /// <summary>
        /// Runs when the owned form reactivates this one. Only an OK result refreshes the selection
        /// and starts a background recalculation of totals, which readerent_TraitmentComplete
        /// finishes.
        /// </summary>
        void saisie_ApresParentReactive(object sender, EventArgs e)
        {
            if (((Form)sender).DialogResult == DialogResult.OK)
            {
                _Gestionliste.OnEvChangeSelection();

                DesignProgress.Traitment traitment = new DesignProgress.Traitment();
                traitment.TraitmentProc += new DesignProgress.Traitment.TraitmentEventHandler(lectureTotal_TraitmentProc);
                traitment.TraitmentComplete += new DesignProgress.Traitment.TraitmentCompleteEventHandler(readerent_TraitmentComplete);
                traitment.BeginExecute(this);
            }
        }
        #endregion
        #region Saisie

        /// <summary>
        /// Only row 7, the purchase-rights entry row built by _FormeListe, accepts edits; every
        /// other row is refused.
        /// </summary>
        void bListDonnee_CanEditLine(object sender, EventArgsEdit e)
        {
            if (e.Ligne == 7)
            {
                e.Valide = true;
                return;
            }
            else
            {
                e.Valide = false;
                return;
            }
        }

        /// <summary>
        /// Column 1 edits the amount (_PA) and column 2 the quantity (_Qte). The value is read from
        /// editor control 1, and only after its OnValidating returns true, so an invalid entry
        /// leaves the previous value in place.
        /// </summary>
        void bListDonnee_ValideEdit(object sender, EventArgsEdit e)
        {
            BListView bList = (BListView)sender;
            if (bList.ControlSaisies[1].OnValidating())
            {
                if (e.Colonne == 1)
                {
                    _PA = Convert.ToDecimal(bList.ControlSaisies[1].Donnee);
                }
                else if (e.Colonne == 2)
                {
                    _Qte = Convert.ToInt32(bList.ControlSaisies[1].Donnee);
                }
            }
        }
        /// <summary>
        /// A pending edit counts only while _ActiveSaisie is set, and is found by comparing the
        /// working values with the last saved copies. Otherwise the base check decides.
        /// </summary>
        protected override bool ContainHasBeenModified()
        {
            if (_ActiveSaisie)
            {
                if (_SavQte != _Qte || _PA != _SavPA)
                    return true;
            }
            return base.ContainHasBeenModified();
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            _Sauvegarde(true);
        }

        /// <summary>
        /// Saves the current values without closing when this event fires, before the selection
        /// moves.
        /// </summary>
        void _Gestionliste_EvAvantChangeSelection(object sender, EventArgs e)
        {
            _Sauvegarde(false);
        }

        /// <summary>
        /// Records which list had focus in _FocusSaisie. With no change it only closes (when
        /// IsClosed is true) and sends nothing. Otherwise it builds the key values: the plan id
        /// first, then one value per reference column that matches a filter control.
        /// enregistrement_TraitmentProc pairs champs[i] with reqinsert[i], so both lists must
        /// follow the same order.
        /// </summary>
        private void _Sauvegarde(bool IsClosed)
        {
            if (_Gestionliste.NiveauSaisie == ElementDeSaisie.Rien)
                _FocusSaisie = bListDonneeT.Focused;
            else
                _FocusSaisie = bListDonnee.Focused;

            if (ContainHasBeenModified())
            {
                List<string> reqinsert = new List<string>();
                List<string> champs = new List<string>();
                string condition = "";
                string reference = "";
                SaisieAuto.CalculBorne(champs, ref condition, ref reference, _Gestionliste.NiveauSaisie);
                //////////////////////Critere supplémentaires
                string[] tablecrit = reference.Split(',');
                reqinsert.Add(_No_EntPlan);
                foreach (string champ in tablecrit)
                {
                    switch (champ.Trim().ToLower())
                    {
                        case "dp.no_marque":
                            reqinsert.Add((string)bMarque.ChampDeReference);
                            break;
                        case "dp.no_magasin":
                            reqinsert.Add((string)bMagasin.ChampDeReference);
                            break;
                        case "dp.no_sous_famille":
                            reqinsert.Add((string)bRfs.ChampDeReference);
                            break;
                        case "dp.no_rayon":
                            reqinsert.Add((string)bRayon.ChampDeReference);
                            break;
                        case "dp.no_famille":
                            reqinsert.Add((string)bFamille.ChampDeReference);
                            break;
                        case "dp.no_categorie1":
                            reqinsert.Add((string)bCat1.ChampDeReference);
                            break;
                        case "dp.no_categorie2":
                            reqinsert.Add((string)bCat2.ChampDeReference);
                            break;
                        case "dp.no_categorie3":
                            reqinsert.Add((string)bCat3.ChampDeReference);
                            break;
                        case "dp.no_categorie4":
                            reqinsert.Add((string)bCat4.ChampDeReference);
                            break;
                        case "dp.no_niveau1":
                            reqinsert.Add((string)bN1.ChampDeReference);
                            break;
                        case "dp.no_niveau2":
                            reqinsert.Add((string)bN2.ChampDeReference);
                            break;
                        case "dp.no_niveau3":
                            reqinsert.Add((string)bN3.ChampDeReference);
                            break;
                        case "dp.no_niveau4":
                            reqinsert.Add((string)bN4.ChampDeReference);
                            break;
                    }
                }

                DesignProgress.Traitment traitment = new DesignProgress.Traitment();
                traitment.TraitmentProc += new DesignProgress.Traitment.TraitmentEventHandler(enregistrement_TraitmentProc);
                traitment.TraitmentComplete += new DesignProgress.Traitment.TraitmentCompleteEventHandler(enregistrement_TraitmentComplete);
                // Task context order: 0 IsClosed, 1 saved amount, 2 saved quantity, 3 new amount,
                // 4 new quantity, 5 field names, 6 condition, 7 key values, 8 the create flag.
                // Both handlers read these positions. The decimals and ints are boxed here, so
                // edits made while the task runs do not change this save.
                traitment.BeginExecute(this, IsClosed, _SavPA, _SavQte, _PA, _Qte, champs, condition, reqinsert, _Create);
            }
            else
            {
                if (IsClosed)
                    Close();
            }
        }

        /// <summary>
        /// Only on success does it adjust totals row 7 by difference instead of reloading. It
        /// computes displayed minus saved plus new; for example, 5,000 - 1,000 + 1,500 gives 5,500.
        /// It then copies the new values into _SavPA/_SavQte so ContainHasBeenModified returns
        /// false, and closes if the save asked for it. On error nothing is updated and the pending
        /// edit remains.
        /// </summary>
        void enregistrement_TraitmentComplete(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null)
            {
                // The cell holds text written with the n0 format. Convert.ToDecimal parses it back
                // with the current culture, whose group separators it accepts.
                decimal pa = Convert.ToDecimal(bListDonneeT.Items[7].data[1].donnee) - (decimal)Source.ContextDatas[1] + (decimal)Source.ContextDatas[3];
                bListDonneeT.Items[7].data[1].donnee = string.Format("{0:n0}", pa);


                int qte = Convert.ToInt32(bListDonneeT.Items[7].data[2].donnee) - (int)Source.ContextDatas[2] + (int)Source.ContextDatas[4];
                bListDonneeT.Items[7].data[2].donnee = qte.ToString();
                _SavPA = _PA;
                _SavQte = _Qte;
                bListDonneeT.Invalidate();
                _ReActive();
                if ((bool)Source.ContextDatas[0]) Close();
            }
        }

        /// <summary>
        /// Only a changed amount (pasai) or quantity (qtesai) is sent. With the create flag, the
        /// key fields are appended to those values as one IUDetPlan instruction. Without it, they
        /// become the where-fields of an update on detplan with the given condition. Any answer
        /// other than NORMAL_RETURN throws a RepException carrying the reply.
        /// </summary>
        void enregistrement_TraitmentProc(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
        {
            var _AncienPA = (decimal)Source.ContextDatas[1];
            var _AncienneQte = (int)Source.ContextDatas[2];
            var _NouveauPA = (decimal)Source.ContextDatas[3];
            var _NouvelleQte = (int)Source.ContextDatas[4];
            var _Champs = (List<string>)Source.ContextDatas[5];
            var _Condition = (string)Source.ContextDatas[6];
            var _Valeurs = (List<string>)Source.ContextDatas[7];
            var _Create = (bool)Source.ContextDatas[8];


            List<RepGestionBase.Replication.Field> tabValue = new List<RepGestionBase.Replication.Field>();

            // If neither value changed, tabValue starts empty. In the update branch, the
            // instruction then carries no field to set.
            if (_AncienPA != _NouveauPA) tabValue.Add(new RepGestionBase.Replication.Field("pasai", _NouveauPA));
            if (_AncienneQte != _NouvelleQte) tabValue.Add(new RepGestionBase.Replication.Field("qtesai", _NouvelleQte));


            RepGestionBase.Replication.Instructions Instructions = new RepGestionBase.Replication.Instructions();
            if (_Create)
            {                
                for (int i = 0; i < _Valeurs.Count; i++)
                    tabValue.Add(new RepGestionBase.Replication.Field(_Champs[i], _Valeurs[i]));

                RepGestionBase.Replication.IUDetPlan I = new RepGestionBase.Replication.IUDetPlan(tabValue.ToArray());
                Instructions.Add(I); 
            }
            else
            {
                RepGestionBase.Replication.Field[] tabWhere = new RepGestionBase.Replication.Field[_Valeurs.Count];
                for (int i = 0; i < _Valeurs.Count; i++)
                    tabWhere[i] = new RepGestionBase.Replication.Field(_Champs[i], _Valeurs[i]);

                RepGestionBase.Replication.InstructionUpdateWithCondition I = new RepGestionBase.Replication.InstructionUpdateWithCondition("detplan", tabValue.ToArray(), _Condition, tabWhere);
                Instructions.Add(I);
            }
            
            // The instruction set is sent with high priority on the task, so the call runs on the
            // worker and not on the UI thread.
            RepMessage msg = SGBDM.SendToReplicateur(Source, RepCommon.Constantes.RepPriorities.PRIORITY_HIGH, Instructions);

            if (msg.AnswerCode != RepAnswerCodes.NORMAL_RETURN) throw new RepException(msg);
       }

        #endregion

        /// <summary>
        /// Collects the visible BrowseRetract controls of Panel1 in the order of its Controls
        /// collection, leaving out those with TotalList set. Navigation and reordering both rely on
        /// this order.
        /// </summary>
        private List<BrowseRetract> _ListConstruction()
        {
            List<BrowseRetract> lt = new List<BrowseRetract>();
            foreach (Control C in vSplitContainer1.Panel1.Controls)
            {
                if (C is BrowseRetract)
                {
                    BrowseRetract br = (BrowseRetract)C;
                    if (br.Visible)
                    {
                        if (!br.TotalList)
                            lt.Add(br);
                    }
                }
            }
            return lt;
        }

        /// <summary>
        /// Advances the filters like an odometer: the last list moves forward and, when it is at
        /// its end, wraps to 0 and the previous list advances. For example, two lists of 3 and 2
        /// items at (0,1) become (1,0), and (2,1) wraps to (0,0). Pending cell edits are cancelled
        /// first.
        /// </summary>
        void vSuivant_Click(object sender, EventArgs e)
        {
            bListDonneeT.AnnuleSaisie();
            bListDonnee.AnnuleSaisie();
            List<BrowseRetract> lt = _ListConstruction();

            try
            {
                // ActiveMove is off while the indices change and is restored in finally. A single
                // OnEvChangeSelection is then raised, even if the loop threw.
                _Gestionliste.ActiveMove = false;
                for (int i = lt.Count - 1; i >= 0; i--)
                {
                    if (lt[i].Selected < (lt[i].Items).Count - 1)
                    {
                        lt[i].Selected++;
                        break;
                    }
                    else
                        lt[i].Selected = 0;
                }
            }
            finally
            {
                _Gestionliste.ActiveMove = true;

                // After the move, focus and the first editable cell go to the totals list at the
                // Rien level and to the detail list otherwise.
                if (_Gestionliste.NiveauSaisie == ElementDeSaisie.Rien)
                {
                    bListDonneeT.Focus();
                    bListDonneeT.EditPremiereCase();
                }
                else
                {
                    bListDonnee.Focus();
                    bListDonnee.EditPremiereCase();
                }
                _Gestionliste.OnEvChangeSelection();
            }        
        }

        /// <summary>
        /// Mirror of vSuivant_Click: the last list steps back and, when at 0, wraps to its last
        /// item and the previous list steps back. For example, lists of 3 and 2 at (1,0) become
        /// (0,1).
        /// </summary>
        void vPrecedent_Click(object sender, EventArgs e)
        {
            bListDonneeT.AnnuleSaisie();
            bListDonnee.AnnuleSaisie();
            List<BrowseRetract> lt = _ListConstruction();

            try
            {
                _Gestionliste.ActiveMove = false;
                for (int i = lt.Count - 1; i >= 0; i--)
                {
                    if (lt[i].Selected > 0)
                    {
                        lt[i].Selected--;
                        break;
                    }
                    else
                        lt[i].Selected = (lt[i].Items).Count - 1;
                }
            }
            finally
            {
                _Gestionliste.ActiveMove = true;

                if (_Gestionliste.NiveauSaisie == ElementDeSaisie.Rien)
                {
                    bListDonneeT.Focus();
                    bListDonneeT.EditPremiereCase();
                }
                else
                {
                    bListDonnee.Focus();
                    bListDonnee.EditPremiereCase();
                }
                _Gestionliste.OnEvChangeSelection();
            }   
        }

        /// <summary>
        /// Moves the focused list to the child index of the list that follows it in lt. The loop
        /// starts at Count-2 because the last list has no follower, so nothing happens when the
        /// last list has focus.
        /// </summary>
        void vUp_Click(object sender, EventArgs e)
        {
            if (vSplitContainer1.Panel1.ContainsFocus)
            {
                List<BrowseRetract> lt = _ListConstruction();
                if (lt.Count > 1)
                {
                    for (int i = lt.Count - 2; i >= 0; i--)
                    {
                        if (lt[i].Focused)
                        {
                            int ordreobj = vSplitContainer1.Panel1.Controls.GetChildIndex(lt[i + 1]);
                            vSplitContainer1.Panel1.Controls.SetChildIndex(lt[i], ordreobj);
                            vSplitContainer1.Panel1.Update();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the focused list to the child index of the list before it in lt. The loop stops at
        /// 1 because the first list has no predecessor.
        /// </summary>
        void vDown_Click(object sender, EventArgs e)
        {
            if (vSplitContainer1.Panel1.ContainsFocus)
            {
                List<BrowseRetract> lt = _ListConstruction();
                if (lt.Count > 1)
                {
                    for (int i = lt.Count - 1; i > 0; i--)
                    {
                        if (lt[i].Focused)
                        {
                            int ordreobj = vSplitContainer1.Panel1.Controls.GetChildIndex(lt[i - 1]);
                            vSplitContainer1.Panel1.Controls.SetChildIndex(lt[i], ordreobj);
                            vSplitContainer1.Panel1.Update();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While _ActiveSaisie is set, the plus key acts as Next and the minus key as Previous, and
        /// the key is consumed. The whole keyData is compared, so a modified key such as Shift+plus
        /// does not match and goes to the base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (_ActiveSaisie)
            {
                switch ((int)keyData)
                {
                    case (int)Keys.Oemplus:
                        vSuivant.PerformClick();
                        return true;
                    case (int)Keys.OemMinus:
                        vPrecedent.PerformClick();
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }


    }
}
