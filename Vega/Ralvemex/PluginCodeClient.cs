/*
 * Handles a scanned or typed code: when it looks like a 12-digit in-store card beginning with
 * "99", it opens a client record window so a client card can be created. When that window is
 * confirmed, it hands the new member number back to the caller. RunPlug stores the caller's
 * request context in _QueVeuxTu. Window_ApresParentReactive reads that context later, so it
 * depends on RunPlug having run first.
 */
using LectureCodeBarres;
using PlugIns;
using PlugIns.Addons.PluginComportement;
using AvForm;
using Clients;
using TemplateRecord;
using System;
using TemplateObjet.API;
using DesignProgress;

namespace Ralvemex
{
		public class PluginCodeClient : IPluggable
		{
				public event EventHandler EvPlugIn;
				/// <summary>
				/// This field is set on each RunPlug call and read again when the record window
				/// closes, so a newer call replaces the context that a pending window will report
				/// to.
				/// </summary>
				private QueVeuxTuTA _QueVeuxTu;

				public void RunPlug(PluginEntry Options, object Param)
				{
						PluginComportementEnvironment EnV = (PluginComportementEnvironment)Param;
						_QueVeuxTu = (QueVeuxTuTA)((object[])EnV.Context)[0];

						// Leading zeros are dropped before the length test; for example,
						// "0991234567890" becomes "991234567890", which is 12 characters and
						// passes.
						string strEan13 = _QueVeuxTu.ChampRecherche.TrimStart(new char[] { '0' });
						QueVeuxTu.TAction Action = _QueVeuxTu.Action;

						// A code that fails any of these tests leaves the request untouched, and
						// EvPlugIn is still raised below.
						if (strEan13.Length == 12 && 
								strEan13.Substring(0, 2) == "99")
						{
								if (FormatString.IsNumeric(strEan13) && Ean13.VerificationKey(strEan13))
								{
										//Il faut creer une carte client
										if (Action == QueVeuxTu.TAction.Achat ||
												Action == QueVeuxTu.TAction.Recherche)
										{
												ClientsModif clientsModif = new ClientsModif();
												VForm Window;
												Window = clientsModif.CreateRecordWindow(_QueVeuxTu._Control.FindForm());
												Window.Owner = _QueVeuxTu._Control.FindForm();
												// The handler is attached before LoadData so that
												// closing the window always reports back through
												// _QueVeuxTu.
												Window.ApresParentReactive += Window_ApresParentReactive;
												clientsModif.SetBrowseContext(new object[] { "1", strEan13, Parametre.CurrentUser.Params.GetString("ralvemexcarte") });
												clientsModif.LoadData("", false, "");
												// Setting NoReturns to "Attendre" tells the caller
												// to wait, because the result arrives later through
												// Window_ApresParentReactive.
												EnV.NoReturns = "Attendre";
										}
								}
						}
						//Gestion des événements
						if (EvPlugIn != null)
								EvPlugIn(this, EventArgs.Empty);
				}

				void Window_ApresParentReactive(object sender, EventArgs e)
				{
					IBrowseRecordFormTemplate BRF = ((IBrowseRecordFormTemplateContainer)sender).GetContain();

						// A window closed without validating the record adds nothing and does not
						// signal completion.
						if (BRF.GetIfRecordValidated())
						{
								QueVeuxTu.RetourClient retourClient = new QueVeuxTu.RetourClient();
								retourClient.TypeInformation = QueVeuxTu.TypeInformation.Client;
								// Convert.ToInt64 throws FormatException if the active reference
								// is a non-numeric string.
								retourClient.No_Membre = Convert.ToInt64(BRF.GetActiveReference());

								_QueVeuxTu.Informations.Add(retourClient);

								if (_QueVeuxTu.TraitmentCompleteEventHandler != null)
								{
										bool Annulation = false;
										// Annulation is passed by reference, but its value is not
										// read after the call.
										_QueVeuxTu.TraitmentCompleteEventHandler(new Traitment(), null, ref Annulation);
								}
						}
				}
		}
}
