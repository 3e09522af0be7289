using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AvForm;
using AvTextBox;
using Exemples;
using LienSGBDM;
using LienSGBDM.UIs;
using Mailing;
using MReportDesigner.Manager;
using norteRo.Metier.BaseSetup;
using Parametre;
using RepClient;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Ventes;
using VReport.Configuration;
using VReport.Constantes;
using Xunit;

using static Vega.Tests.TestDatabase;

namespace Vega.Tests
{
    /// <summary>
    /// Recherche, définitions de rapports, valeurs des rapports, publipostage et ventes NF525, sur le poste connecté
    /// </summary>
    [Collection("SGBDM.Replicateur")]
    public class ReportsTests : IClassFixture<ClientFixture>
    {
        private readonly ClientFixture _F;
        /// <summary>
        /// "zq" plus 6 hex characters, for example "zq1a2b3c". xUnit creates a new instance for
        /// each test, so every test tags its rows in the shared database with its own marker.
        /// </summary>
        private readonly string _T = "zq" + Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// Fixed cultures make the formatting checks independent of the machine's culture.
        /// </summary>
        private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR"), En = CultureInfo.GetCultureInfo("en-US");

        public ReportsTests(ClientFixture fixture)
        {
            _F = fixture;
            // Each test instance opens the replicator on the local daemon at the fixture's port.
            SGBDM.Replicateur.Open(new ProgressTraitment(), "127.0.0.1", _F.Login, "secret", new OpenConfig(), _F.Daemon.Port);
        }

        /// <summary>
        /// Controls must be touched on the window's thread, so every read and action goes through
        /// Invoke.
        /// </summary>
        private T Ui<T>(Func<T> f) => (T)_F.Fenetre.Invoke(f);

        private void Ui(Action a) => _F.Fenetre.Invoke(a);

        private static long Insere(string sql) => TestDatabase.Long(TestDatabase.Contexte(), sql);

        /// <summary>
        /// The search is recursive; Single throws when no control, or more than one, has that name.
        /// </summary>
        private static Control Trouve(Control parent, string nom) => parent.Controls.Find(nom, true).Single();

        /// <summary>
        /// Returns every descendant, each parent before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Tous(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Tous(c)));

        /// <summary>
        /// The form is created and shown on the UI thread, so its handle belongs to that thread.
        /// </summary>
        private T Ouvre<T>(Func<T> cree) where T : Form => Ui(() =>
        {
            T f = cree();
            f.Show();
            return f;
        });

        [Fact]
        public void RechercheListsMatchesThenSelectionWindowRecentsAndCheckMustExist()
        {
            // Names are stored in upper case and searched with the lower-case tag, so the search
            // ignores case.
            string t = _T.ToUpper();
            long a = Insere($"INSERT INTO magasin (code_magasin, nom) VALUES ('A1', '{t} Centre') RETURNING no_magasin");
            long b = Insere($"INSERT INTO magasin (code_magasin, nom) VALUES ('B1', 'Gare {t}') RETURNING no_magasin");
            // This magasin is quarantined and must not be listed, which is why exactly two items
            // are expected.
            Insere($"INSERT INTO magasin (code_magasin, nom, quarantaine) VALUES ('C1', '{t} Fermé', 1) RETURNING no_magasin");
            // Per-test user parameters make the recent list start empty.
            CurrentUser.ConfortParams = new UtilisateurParam("reports-" + _T);
            FenetreExemples f = Ouvre(() => new FenetreExemples());
            RechercheMagasin r = f.Recherche;
            Ui(() => { f.Montre(); r.Pmax = int.MaxValue; r.InitText(_T); });
            Func<string[]> items = () => Ui(() => r.vSaisieText.Items.Cast<string>().ToArray());
            Attend(() => items().Length == 2 ? "" : null);
            // Each item is shown as "name (code)".
            Assert.Equal(new[] { t + " Centre (A1)", "Gare " + t + " (B1)" }, items());

            // The private handler is invoked through reflection, as a user's commit would trigger
            // it.
            Ui(() => { r.vSaisieText.SelectedIndex = 1; Prive("vSaisieText_SelectionChangeCommitted").Invoke(r, new object[] { null, EventArgs.Empty }); });
            Assert.Equal(b.ToString(), Ui(() => r.Choix));
            Assert.Equal(new object[] { "Gare " + t, "B1" }, Ui(() => r.Donnees));

            // After the reset, the recent list holds only the one choice committed above.
            Ui(() => { r.ResetObject(); Prive("_LoadRecent").Invoke(r, null); });
            Attend(() => items().Length == 1 ? "" : null);
            Assert.Equal("Gare " + t + " (B1)", items()[0]);

            Ui(() => r.onClick_vBRecherche());
            SelectForm s = Attend(() => Ui(() => Application.OpenForms.OfType<SelectForm>().FirstOrDefault()));
            Ui(() =>
            {
                // The row is selected by its reference, which is the magasin key, and then
                // confirmed with the form's only button.
                s.BSelect.Selected = s.BSelect.Items.FindIndex(i => (string)i.Reference == a.ToString());
                s.Controls.OfType<Button>().Single().PerformClick();
            });
            Attend(() => Ui(() => r.Choix) == a.ToString() ? "" : null);
            Assert.Equal(t + " Centre (A1)", Ui(() => r.Text));

            Ui(() => r.Text = "inconnu " + _T);
            // An unknown text fails the check and shows why in the hot spot.
            Assert.False(Ui(() => r.CheckMustExist(true)));
            Assert.Equal("La valeur saisie n'existe pas", Ui(() => Application.OpenForms.OfType<VCtrlHotSpot>().Single().Text));
            Ui(() => r.Text = "");
            // An empty text fails with a different message, the required-field one.
            Assert.False(Ui(() => r.CheckMustExist(true)));
            Assert.Equal("Ce champ doit être renseigné", Ui(() => Application.OpenForms.OfType<VCtrlHotSpot>().Single().Text));
            Ui(() => f.Close());
        }

        [Fact]
        public void SelectionWindowShowsTheRowsAboveTheChoiceAndKeepsTheArrows()
        {
            // le magasin choisi, dernier de la liste (ceux des passages précédents en quarantaine)
            long z = Insere($"WITH q AS (UPDATE magasin SET quarantaine = 1 WHERE nom LIKE 'zzz%') INSERT INTO magasin (code_magasin, nom) VALUES ('Z1', 'zzz{_T}') RETURNING no_magasin");
            // The chosen magasin is the last one by name, because the earlier 'zzz' rows were
            // quarantined first.
            FenetreExemples f = Ouvre(() => new FenetreExemples());
            RechercheMagasin r = f.Recherche;
            Ui(() => { f.Montre(); r.Pmax = int.MaxValue; r.Choix = z.ToString(); });
            Attend(() => Ui(() => r.Text) == $"zzz{_T} (Z1)" ? "" : null);
            Ui(() => r.onClick_vBRecherche());
            Browse.Browse g = Attend(() => Ui(() => Application.OpenForms.OfType<SelectForm>().FirstOrDefault(s => s.Visible)?.BSelect));
            // Number of whole rows shown, for example (200 - 20) / 18 = 10.
            int visibles = Ui(() => (g.Height - g.TailleHeader) / g.Tailleligne);
            // _Haut is the first row shown. With the choice last, it is count minus visible rows,
            // so the rows above the choice fill the window.
            Assert.Equal(Ui(() => Math.Max(0, g.Items.Count - visibles)), Ui(() => (int)typeof(Listes.BListView).GetField("_Haut", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g)));
            // 0x100 is WM_KEYDOWN. Returning false means the Down key is not consumed and stays
            // with the list.
            Message bas = Message.Create(Ui(() => g.Handle), 0x100, (IntPtr)Keys.Down, IntPtr.Zero);
            Assert.False(Ui(() => g.PreProcessMessage(ref bas)));
            Ui(() => { g.FindForm().Close(); f.Close(); });
        }

        [Fact]
        public void ChoiceFromTheSelectionWindowIsSavedAsRecent()
        {
            // Only one magasin matches the tag, so the list has a single item.
            Insere($"INSERT INTO magasin (code_magasin, nom) VALUES ('B1', 'Gare {_T}') RETURNING 0");
            long lyon = Insere($"INSERT INTO magasin (code_magasin, nom) VALUES ('L1', 'Lyon') RETURNING no_magasin");
            CurrentUser.ConfortParams = new UtilisateurParam("recents-" + _T);
            FenetreExemples f = Ouvre(() => new FenetreExemples());
            RechercheMagasin r = f.Recherche;
            Ui(() => { f.Montre(); r.Pmax = int.MaxValue; r.InitText(_T); });
            Attend(() => Ui(() => r.vSaisieText.Items.Count == 1 ? "" : null));
            Ui(() => { r.vSaisieText.SelectedIndex = 0; Prive("vSaisieText_SelectionChangeCommitted").Invoke(r, new object[] { null, EventArgs.Empty }); });
            Assert.NotEqual("", Ui(() => r.Choix)); // la recherche de la saisie finie
            Ui(() => r.onClick_vBRecherche());
            SelectForm s = Attend(() => Ui(() => Application.OpenForms.OfType<SelectForm>().FirstOrDefault()));
            Ui(() =>
            {
                s.BSelect.Selected = s.BSelect.Items.FindIndex(i => (string)i.Reference == lyon.ToString());
                s.Controls.OfType<Button>().Single().PerformClick();
            });
            // The chosen magasin becomes the first recent entry, with its text stored in lower
            // case.
            Assert.Equal("lyon", AvAbstractRecherche.Recent.LoadFromXML((string)CurrentUser.ConfortParams.GetParam("AvRecherche", "ListRecents:magasin", "")).Recents[0].Saisie[0]);
            Ui(() => f.Close());
        }

        [Fact]
        public void FailedReadLetsChoixAnswer()
        {
            FenetreExemples f = Ouvre(() => new FenetreExemples());
            RechercheMagasin r = f.Recherche;
            // A condition on an unknown column makes the read fail and shows an error box.
            Ui(() => { f.Montre(); typeof(AvAbstractRecherche).GetField("_SQLAddCondition", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(r, "AND inconnue = 0"); r.Choix = "1"; });
            Form erreur = Attend(() => Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(m => m.GetType().Name == "MessageBoxForm")));
            // Once the box is closed, setting Choix must still take effect.
            Ui(() => { erreur.DialogResult = DialogResult.OK; r.Choix = ""; });
            Assert.Equal("", Ui(() => r.Choix)); // la lecture en échec est finie
            Ui(() => f.Close());
        }

        private static MethodInfo Prive(string nom) => typeof(AvAbstractRecherche).GetMethod(nom, BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void DefinitionsListedByPathAndRestrictedThenSelectionLoadsTheDefinition()
        {
            string valeurs = "(categorie, libelle, chemin, no_profil, selecteur, xml_def) VALUES ";
            long jour = Insere($"INSERT INTO definitions {valeurs} (2, 'Jour', 'Ventes', NULL, '{_T}', '<def>jour</def>') RETURNING no_definitions");
            // Only 'Jour' and 'Analyse' are expected: 'Stock' is removed by the restriction,
            // 'Privée' has profile -1, and 'Modèle' has category 1.
            Insere($"INSERT INTO definitions {valeurs} (2, 'Stock', 'Stock|Détail', NULL, '{_T}', ''), (4, 'Analyse', '', NULL, '{_T}', ''), " +
                $"(2, 'Privée', 'Ventes', -1, '{_T}', ''), (1, 'Modèle', 'Ventes', NULL, '{_T}', '') RETURNING 0");
            ManualResetEvent chargee = new ManualResetEvent(false), choisie = new ManualResetEvent(false);
            DefinitionsControl.SelectedDefinitionsEventArgs choix = null;
            FenetreExemples f = Ouvre(() => new FenetreExemples());
            DefinitionsControl d = f.Definitions;
            d.Selectors = new[] { _T };
            d.AjoutRestriction(MetierDefinitions.Category.MReport, "Stock");
            // The handlers are attached before Montre, so the first load is not missed.
            d.LoadListDone += (source, args) => chargee.Set();
            d.SelectedDefinitions += (source, args) => { choix = args; choisie.Set(); };
            Ui(() => f.Montre());
            Assert.True(chargee.WaitOne(20000));
            ListView liste = Ui(() => d.Controls.OfType<ListView>().Single());
            Assert.Equal(new[] { "Rapports:Analyse", "Ventes:Jour" }, Ui(() => liste.Items.Cast<ListViewItem>().Select(i => i.Group.Header + ":" + i.Text).OrderBy(x => x).ToArray()));

            Ui(() => liste.Items.Cast<ListViewItem>().Single(i => i.Text == "Jour").Selected = true);
            Assert.True(choisie.WaitOne(20000));
            Assert.Equal(jour.ToString(), choix.SelectedItem.Id);
            Assert.Equal("<def>jour</def>", choix.SelectedDefinition.XmlDef);

            // une définition supprimée entre-temps : le refus s'affiche, aucun choix n'est annoncé
            choisie.Reset();
            // The row is deleted directly in the database while the list still shows it.
            Insere($"DELETE FROM definitions WHERE selecteur = '{_T}' AND libelle = 'Analyse' RETURNING 0");
            Ui(() => liste.Items.Cast<ListViewItem>().Single(i => i.Text == "Analyse").Selected = true);
            Form refus = Attend(() => Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Visible && o.GetType().Name == "MessageBoxForm")));
            Ui(() => refus.DialogResult = DialogResult.OK);
            // WaitOne(0) checks the event without waiting.
            Assert.False(choisie.WaitOne(0));
            Ui(() => f.Close());
        }

        [Fact]
        public void ElementParameterLoadsLabelsFlagsQuarantineAndFormatsPerCulture()
        {
            ContexteReplicateur ctx = TestDatabase.Contexte();
            long un = Insere($"INSERT INTO magasin (code_magasin, nom) VALUES ('{_T}1', 'Un') RETURNING no_magasin");
            long deux = Insere($"INSERT INTO magasin (code_magasin, nom, quarantaine) VALUES ('{_T}2', 'Deux', 1) RETURNING no_magasin");
            // QuaRequest names the table whose quarantine flag marks a label as deleted.
            ColumnParameter magasin = new ColumnParameter(ElementFieldType.Reference) { LibRequest = "SELECT DISTINCT no_magasin, code_magasin, nom FROM magasin", QuaRequest = "magasin", UserParams = ctx.UserParams };
            VReport.ReportDatas.DataSet donnees = new VReport.ReportDatas.DataSet(new VReport.VReport());
            // 0 has no magasin row.
            donnees.Rows.AddRange(new[] { new object[] { un }, new object[] { deux }, new object[] { 0L } });
            magasin.ConsolidateData(ctx, donnees);
            Assert.Equal(("Un", false), (magasin.Format(un).Text, magasin.Format(un).Deleted));
            Assert.Equal(("Deux", true), (magasin.Format(deux).Text, magasin.Format(deux).Deleted));
            Assert.Equal(_T + "1", magasin.OrderKey(un));
            // A key without a label is shown as "??" followed by the key.
            Assert.Equal("?? 0", magasin.Format(0L).Text);
            // A newline after SELECT and no DISTINCT must still give the labels.
            ColumnParameter lignes = new ColumnParameter(ElementFieldType.Reference) { LibRequest = "SELECT\nno_magasin, code_magasin, nom FROM magasin", UserParams = ctx.UserParams };
            lignes.ConsolidateData(ctx, donnees);
            Assert.Equal("Un", lignes.Format(un).Text);

            Func<ElementFieldType, CultureInfo, object, string> format = (type, culture, valeur) => new ColumnParameter(type) { RenderCulture = culture, UserParams = new ParamsValues() }.Format(valeur).Text;
            Assert.Equal("1,234.50", format(ElementFieldType.Money, En, 1234.5m));
            Assert.EndsWith(",50", format(ElementFieldType.Money, Fr, 1234.5m));
            Assert.Equal("3/15/2024 - Friday", format(ElementFieldType.Date, En, new DateTime(2024, 3, 15)));
            Assert.Equal("15/03/2024 - Vendredi", format(ElementFieldType.Date, Fr, new DateTime(2024, 3, 15)));
            Assert.Equal("Février", format(ElementFieldType.Mois, Fr, 2));
            Assert.Equal("Trimestre 2/2024 : de avril à juin", format(ElementFieldType.Trimestre, Fr, "2024-2"));
            Assert.Equal("3 123456 789012", new ColumnParameter(ElementFieldType.Texte) { TextTransformation = TextTransformations.EAN13 }.Format("3123456789012").Text);
            Assert.Equal("BCDE", new ColumnParameter(ElementFieldType.Money) { TextTransformation = TextTransformations.EncodedPrice, RenderCulture = En }.Format(1234m).Text);
            // With resolvedDataAreDiff set, quantities are shown with an explicit sign.
            Assert.Equal(new[] { "+3", "-2" }, new[] { 3, -2 }.Select(q => new ColumnParameter(ElementFieldType.Quantity) { resolvedDataAreDiff = true, RenderCulture = En }.Format(q).Text));
            Assert.Equal("Coche16", new ColumnParameter(ElementFieldType.Bool) { TextTransformation = TextTransformations.IconizeYesNo }.Format(true).Text);
            Assert.False(new ColumnParameter { TextTransformation = TextTransformations.EncodedPrice }.Iconized());

            Assert.Contains(VReportAgregatMode.Sum, ElementParameter.GetCompatibleAgregatModes(ElementFieldType.Money));
            Assert.DoesNotContain(VReportAgregatMode.Sum, ElementParameter.GetCompatibleAgregatModes(ElementFieldType.Texte));
            Assert.Contains(TextTransformations.IconizeYesNo, ElementParameter.GetCompatibleTextTransformations(ElementFieldType.Bool, true));
            Assert.DoesNotContain(TextTransformations.IconizeYesNo, ElementParameter.GetCompatibleTextTransformations(ElementFieldType.Bool, false));
        }

        [Fact]
        public void ElementParameterPhotosStayWhenACloneIsDisposed()
        {
            ContexteReplicateur ctx = TestDatabase.Contexte();
            long photo = Insere("INSERT INTO photo (data) VALUES ('\\x01') RETURNING no_photo");
            long sequence = Insere($"INSERT INTO listesequencephoto (no_sequencephoto, no_photo) VALUES ({photo} + 900000000, {photo}) RETURNING no_sequencephoto");
            ColumnParameter photos = new ColumnParameter(ElementFieldType.RefPhoto) { UserParams = ctx.UserParams };
            VReport.ReportDatas.DataSet donnees = new VReport.ReportDatas.DataSet(new VReport.VReport());
            donnees.Rows.Add(new object[] { sequence });
            photos.ConsolidateData(ctx, donnees);
            // The temporary file path is read from the private field.
            string fichier = ((VReport.Utilitaires.TmpPhotosFile)typeof(ElementParameter).GetField("_TmpPhotoData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(photos)).Fichiers[sequence.ToString()];
            ((ElementParameter)photos.Clone()).Dispose();
            // Disposing a clone must not delete files the original still uses.
            Assert.True(System.IO.File.Exists(fichier));
            photos.Dispose();
        }

        [Fact]
        public void MailingCreatedThroughTheWizardSavedThroughTheServerAndLoadedByNumber()
        {
            // Beta has no mail, so with vCAvecMail checked only Alpha is listed.
            Insere($"INSERT INTO membre (nom, prenom, mail) VALUES ('{_T}Alpha', 'Ana', 'ana@exemple.fr'), ('{_T}Beta', 'Bob', '') RETURNING 0");
            Publipostage p = Ouvre(() => new Publipostage());
            Ui(() =>
            {
                Trouve(p, "vTLibelle").Text = "Campagne " + _T;
                Trouve(p, "vTFiltreNom").Text = _T;
                ((CheckBox)Trouve(p, "vCAvecMail")).Checked = true;
                Tous(p).OfType<Button>().Single(c => c.Text == "Liste des clients du mailing").PerformClick();
            });
            Assert.Equal(new[] { _T + "Alpha" }, Ui(() => ((ListView)Trouve(p, "vLClients")).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
            Ui(() =>
            {
                ((Button)Trouve(p, "vBSuivant")).PerformClick();
                ((NumericUpDown)Trouve(p, "vNMontant")).Value = 10;
                ((DateTimePicker)Trouve(p, "vDDateFin")).Value = new DateTime(2030, 1, 31);
                ((Button)Trouve(p, "vBAjouterBon")).PerformClick();
                ((Button)Trouve(p, "vBSuivant")).PerformClick();
                Trouve(p, "vTSujet").Text = "Soldes";
                ((Button)Trouve(p, "vBEnregistrer")).PerformClick();
            });
            // The wizard closes itself after saving; the test waits until the form is disposed.
            Attend(() => Ui(() => p.IsDisposed) ? "" : null);
            ContexteReplicateur ctx = TestDatabase.Contexte();
            long no = TestDatabase.Long(ctx, $"SELECT no_mailing FROM mailing WHERE libelle = 'Campagne {_T}'");
            Assert.Equal("Soldes", ctx.SQLReader($"SELECT sujet FROM mailing WHERE no_mailing = {no}"));
            // The voucher row must hold the member, the amount of 10 and the end date.
            Assert.Equal($"{_T}Alpha 10 2030-01-31", ctx.SQLReader($"SELECT m.nom || ' ' || b.montant || ' ' || b.date_fin FROM bon AS b JOIN membre AS m USING(no_membre) WHERE b.no_mailing = {no}"));

            Publipostage charge = Ouvre(() => new Publipostage { No_Reference = no });
            // Loading by number shows the saved subject and the viewing title.
            Assert.Equal(("Soldes", "Visualisation d'une campagne de publipostage/Mailing"), Ui(() => (Trouve(charge, "vTSujet").Text, charge.Text)));
            Ui(() => charge.Close());
        }

        [Fact]
        public void MailingWizardStepPanelShowsItsTitle()
        {
            Publipostage p = Ouvre(() => new Publipostage());
            Label titre = Ui(() => Tous(p).OfType<Label>().Single(l => l.Text == "Création du publipostage/Mailing"));
            // The step title must fit its label without being cut.
            Assert.True(Ui(() => TextRenderer.MeasureText(titre.Text, titre.Font).Width <= titre.Width));
            Ui(() => p.Close());
        }

        [Fact]
        public void SignedSalesListedWithTheirPaymentParts()
        {
            ContexteReplicateur ctx = TestDatabase.Contexte();
            long signee = Insere("INSERT INTO ligvte (caisse, date_vte, total_ttc) VALUES ('C9', now(), 25.5) RETURNING no_ligvte");
            long autre = Insere("INSERT INTO ligvte (caisse, date_vte, total_ttc) VALUES ('C9', now(), 3) RETURNING no_ligvte");
            // Only one sale gets a signature; both sales get payment rows.
            TestDatabase.Exec((RepGestionSQL.SqlConnectionsPool)ctx.Pool, $"UPDATE ligvte SET signature = '{Signature.GetChaineVente(ctx, signee)}' WHERE no_ligvte = {signee}; " +
                $"INSERT INTO regvte (no_ligvte, type, rg) VALUES ({signee}, 'CB', 20), ({signee}, 'ESP', 5.5), ({autre}, 'CB', 3)");
            ListeVentesNF525 l = Ouvre(() => new ListeVentesNF525());
            ListView liste = (ListView)Ui(() => Trouve(l, "vLVentes"));
            ListViewItem vente = Attend(() => Ui(() => liste.Items.Cast<ListViewItem>().FirstOrDefault(i => (string)i.Tag == signee.ToString())));
            // Column 5 lists the payments as "type amount" separated by ';'.
            Assert.Equal(new[] { "CB", "ESP" }, Ui(() => vente.SubItems[5].Text.Split(';').Select(r => r.Trim().Split(' ')[0]).ToArray()));
            // The unsigned sale must not be listed.
            Assert.DoesNotContain(Ui(() => liste.Items.Cast<ListViewItem>().Select(i => (string)i.Tag).ToArray()), n => n == autre.ToString());
            Ui(() => l.Close());
        }
    }
}
