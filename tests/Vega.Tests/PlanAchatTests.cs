/*
 * Drives the purchase-plan screens of a live client against a test database and a replication
 * daemon. The class fixture creates a buyer profile and a reader profile, starts one client
 * window, and each test instance reconnects as the buyer when needed. Every control access is
 * marshalled onto the window thread through Invoke. Waits go through Attend, whose conditions
 * return an empty string when met and null otherwise. Donnees seeds fresh collections, rayons,
 * familles, sizes, receptions, sales and orders with unique labels. Plan sends the creation of a
 * plan to the replicator. The tests then check displayed figures, saved entries, automatic fill,
 * recalculation, the filter display and the size graph.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ExeDirect;
using LienSGBDM;
using Listes;
using PlanAchat;
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using VReport.Graphs.TypeDonnees;
using Xunit;

using static Vega.Tests.TestDatabase;

namespace Vega.Tests
{
    /// <summary>
    /// Le poste connecté au réplicateur par un acheteur (droits des plans d'achats) ; un lecteur n'a que celui de la fenêtre
    /// </summary>
    public class PlanAchatFixture : IDisposable
    {
        public readonly ReplicationDaemon Daemon;
        /// <summary>
        /// The random 8-hex suffix keeps logins distinct across runs sharing one database.
        /// </summary>
        public readonly string Acheteur = "pa" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Lecteur = "pl" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Kept as the raw value returned by the insert; it is interpolated into SQL and later used
        /// to find the profile's default plan.
        /// </summary>
        public readonly object Profil;
        public FenetrePrincipale Fenetre;
        public Connexion Connexion;

        public PlanAchatFixture()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            Profil = contexte.SQLReader("INSERT INTO profil (libelle) VALUES ('acheteur') RETURNING no_profil");
            object lecteur = contexte.SQLReader("INSERT INTO profil (libelle) VALUES ('lecteur') RETURNING no_profil");
            // The buyer profile gets the window right plus the create, modify and plan-choice
            // rights; the reader gets only the window right. Both passwords are the hex SHA-256 of
            // 'secret', the literal that Connecte sends.
            TestDatabase.Exec((SqlConnectionsPool)contexte.Pool, $"INSERT INTO profil_droit VALUES ({Profil}, 'Achats_PlanDachats'), ({Profil}, 'PlanAchatCreer'), " +
                $"({Profil}, 'PlanAchatModifier'), ({Profil}, 'DROIT_CHOIXPLAN'), ({lecteur}, 'Achats_PlanDachats'); INSERT INTO utilisateur (login, motpasse, no_profil) VALUES " +
                $"('{Acheteur}', encode(sha256('secret'), 'hex'), {Profil}), ('{Lecteur}', encode(sha256('secret'), 'hex'), {lecteur})");
            Connexion = TestDatabase.DemarrePoste(out Daemon, out Fenetre);
        }

        /// <summary>
        /// The window closes first, then the replicator link, then the daemon that link talks to.
        /// </summary>
        public void Dispose()
        {
            TestDatabase.FermePoste(Fenetre);
            SGBDM.Replicateur.Close();
            Daemon.Stop();
        }
    }

    /// <summary>
    /// Every class that touches the static SGBDM.Replicateur shares this collection name, so xUnit
    /// runs them one after another and never in parallel.
    /// </summary>
    [Collection("SGBDM.Replicateur")]
    public class PlanAchatTests : IClassFixture<PlanAchatFixture>
    {
        private readonly PlanAchatFixture _F;
        private readonly Random _Hasard = new Random();
        /// <summary>
        /// Keys of the rows made by Donnees, kept as strings for interpolation into SQL.
        /// </summary>
        private string R1, R2, F1, F3, SF1, SF2, SF3, Ref, Coll, TS, TM;

        /// <summary>
        /// xUnit builds one instance per test, so each test starts logged in as the buyer even if
        /// an earlier test left the reader or no link.
        /// </summary>
        public PlanAchatTests(PlanAchatFixture fixture)
        {
            _F = fixture;
            Connecte(_F.Acheteur);
        }

        /// <summary>
        /// Does nothing when the login is already connected. Otherwise it closes the link, starts
        /// Connect on the window thread with BeginInvoke so this thread can block, and waits up to
        /// 20 s for EvConnection. The handler is removed afterwards so later connections do not
        /// signal this event.
        /// </summary>
        private void Connecte(string login)
        {
            if (SGBDM.Replicateur.CurrentUser.Name == login && SGBDM.Replicateur.LinkState.HasFlag(NetworkLayer.VNWClientLinkState.NLLE_Connecte))
                return;
            SGBDM.Replicateur.Close();
            ManualResetEvent connected = new ManualResetEvent(false);
            EventHandler handler = (sender, e) => connected.Set();
            _F.Connexion.EvConnection += handler;
            _F.Fenetre.BeginInvoke(new MethodInvoker(() => _F.Connexion.Connect(login, "secret", "127.0.0.1", _F.Daemon.Port)));
            Assert.True(connected.WaitOne(20000));
            _F.Connexion.EvConnection -= handler;
        }

        /// <summary>
        /// Invoke blocks until the delegate has run on the window thread and returns its result as
        /// object, hence the cast.
        /// </summary>
        private T Ui<T>(Func<T> f) => (T)_F.Fenetre.Invoke(f);

        private void Ui(Action a) => _F.Fenetre.Invoke(a);

        /// <summary>
        /// Waits for the most recently opened visible form of type T.
        /// </summary>
        private T Fenetre<T>() where T : Form => Attend(() => Ui(() => Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible)));

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null and this
        /// line throw.
        /// </summary>
        private static T Champ<T>(object o, string nom) => (T)o.GetType().GetField(nom, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// One static context shared by all instances, used for direct SQL outside the client.
        /// </summary>
        private static readonly ContexteReplicateur _Contexte = TestDatabase.Contexte();

        /// <summary>
        /// Returns the query's first value as text; Convert.ToString turns a null result into an
        /// empty string.
        /// </summary>
        private static string Sql(string sql) => Convert.ToString(_Contexte.SQLReader(sql));

        /// <summary>
        /// Une collection de référence, celle du plan et la suivante ; deux rayons, trois sous-familles, des tailles S et M ;
        /// avant la période : 5 S reçus ; pendant : reçus 20 S, 10 M, 8 SF2, 4 SF3 ; vendus 12 S, 3 M remisés, 8 SF2 soldés, 1 SF3 ;
        /// commandés 30 S, 10 SF2 ; tout au PA de 10
        /// </summary>
        private void Donnees()
        {
            // A random year from 3000 to 7999 gives each data set its own periods; d + 2 years
            // still stays below year 10000.
            DateTime d = new DateTime(3000 + _Hasard.Next(5000), 1, 1);
            // Adds 6 hex characters to make each label unique.
            string L(string s) => s + Guid.NewGuid().ToString("N").Substring(0, 6);
            string D(DateTime t) => "'" + StringSQL.FormatSQLDateTime(t) + "'";
            Ref = Sql($"INSERT INTO collection (libelle, date_debut) VALUES ('{L("ref")}', {D(d)}) RETURNING no_collection");
            Coll = Sql($"INSERT INTO collection (libelle, date_debut) VALUES ('{L("col")}', {D(d.AddYears(1))}) RETURNING no_collection");
            Sql($"INSERT INTO collection (libelle, date_debut) VALUES ('{L("sui")}', {D(d.AddYears(2))})");
            R1 = Sql($"INSERT INTO rayon (libelle) VALUES ('{L("0r")}') RETURNING no_rayon");
            R2 = Sql($"INSERT INTO rayon (libelle) VALUES ('{L("zr")}') RETURNING no_rayon");
            F1 = Sql($"INSERT INTO famille (no_rayon, libelle) VALUES ({R1}, '{L("0f")}') RETURNING no_famille");
            string f2 = Sql($"INSERT INTO famille (no_rayon, libelle) VALUES ({R1}, '{L("zf")}') RETURNING no_famille");
            F3 = Sql($"INSERT INTO famille (no_rayon, libelle) VALUES ({R2}, '{L("f")}') RETURNING no_famille");
            // Only SF1 gets the S/M grid; SF2 and SF3 articles have no size (NULL no_libtaille).
            string grille = Sql("INSERT INTO grille_taille (libelle) VALUES ('SM') RETURNING no_grille_taille");
            TS = Sql($"INSERT INTO libtaille (no_grille_taille, libelle, ordre) VALUES ({grille}, 's', 1) RETURNING no_libtaille");
            TM = Sql($"INSERT INTO libtaille (no_grille_taille, libelle, ordre) VALUES ({grille}, 'm', 2) RETURNING no_libtaille");
            SF1 = Sql($"INSERT INTO sous_famille (no_famille, libelle, no_grille_taille) VALUES ({F1}, '{L("a")}', {grille}) RETURNING no_sous_famille");
            SF2 = Sql($"INSERT INTO sous_famille (no_famille, libelle) VALUES ({f2}, '{L("b")}') RETURNING no_sous_famille");
            SF3 = Sql($"INSERT INTO sous_famille (no_famille, libelle) VALUES ({F3}, '{L("c")}') RETURNING no_sous_famille");
            string mag = Sql("INSERT INTO magasin (nom) VALUES ('m') RETURNING no_magasin");
            // Caches one modele/critmod per sous-famille and collection, so the S and M articles
            // of SF1 in one collection share the same critmod.
            System.Collections.Generic.Dictionary<string, string> critmods = new System.Collections.Generic.Dictionary<string, string>();
            string Article(string sf, string taille, string coll)
            {
                // On first use of a pair, the modele insert runs inside the critmod insert and its
                // key feeds the critmod row.
                if (!critmods.TryGetValue(sf + "/" + coll, out string critmod))
                    critmods[sf + "/" + coll] = critmod = Sql($"INSERT INTO critmod (no_modele, no_collection) VALUES ({Sql($"INSERT INTO modele (no_sous_famille) VALUES ({sf}) RETURNING no_modele")}, {coll}) RETURNING no_critmod");
                // All articles are in the single magasin m at a PA of 10.
                return Sql($"INSERT INTO article (no_critmod, no_magasin, no_libtaille, pa) VALUES ({critmod}, {mag}, {taille ?? "NULL"}, 10) RETURNING no_article");
            }
            void Recu(string art, int q, DateTime t, string coll)
            {
                // Each reception gets its own header, line and detail; the line takes the
                // article's critmod.
                string ent = Sql($"INSERT INTO entmvt (no_collection, date_ent, flag_type, maj) VALUES ({coll}, {D(t)}, 11, 2) RETURNING no_entmvt");
                string lig = Sql($"INSERT INTO ligmvt (no_entmvt, no_critmod) SELECT {ent}, no_critmod FROM article WHERE no_article = {art} RETURNING no_ligmvt");
                Sql($"INSERT INTO detmvt (no_ligmvt, no_article, qt_liv, pa) VALUES ({lig}, {art}, {q}, 10)");
            }
            // All sales are dated d + 60 days, inside the reference collection's period.
            void Vendu(string art, int q, int pv, int remise, int solde) =>
                Sql($"INSERT INTO detvte (no_article, qt_vte, date_vte, pvht, remise, solde) VALUES ({art}, {q}, {D(d.AddDays(60))}, {pv}, {remise}, {solde})");
            string Commande(string art, int q, int liv, int ann, string coll)
            {
                string ent = Sql($"INSERT INTO entcde (no_collection) VALUES ({coll}) RETURNING no_entcde");
                string lig = Sql($"INSERT INTO ligcde (no_entcde) VALUES ({ent}) RETURNING no_ligcde");
                return Sql($"INSERT INTO detcde (no_ligcde, no_article, qt_cde, qt_liv, qt_ann, pa) VALUES ({lig}, {art}, {q}, {liv}, {ann}, 10)");
            }
            // The pre-period reception of 5 S (d − 10 days) is SF1's starting stock; the rest
            // falls after d.
            string s = Article(SF1, TS, Ref), m = Article(SF1, TM, Ref), b = Article(SF2, null, Ref), c = Article(SF3, null, Ref);
            Recu(s, 5, d.AddDays(-10), Ref);
            Recu(s, 20, d.AddDays(30), Ref);
            Recu(m, 10, d.AddDays(30), Ref);
            Recu(b, 8, d.AddDays(30), Ref);
            Recu(c, 4, d.AddDays(30), Ref);
            Vendu(s, 12, 240, 0, 0);
            Vendu(m, 3, 60, 6, 0);
            Vendu(b, 8, 160, 0, 16);
            Vendu(c, 1, 20, 0, 0);
            Commande(s, 30, 0, 0, Ref);
            Commande(b, 10, 0, 0, Ref);
            // La collection du plan : 7 S reçus, 2 M transférés, 12 S encore attendus
            string s2 = Article(SF1, TS, Coll), m2 = Article(SF1, TM, Coll);
            Recu(s2, 7, d.AddYears(1).AddDays(10), Coll);
            string mm = Sql($"INSERT INTO mvtmagasin (no_collection, datevaleur) VALUES ({Coll}, {D(d.AddYears(1).AddDays(20))}) RETURNING no_mvtmagasin");
            string ml = Sql($"INSERT INTO mvtlig (no_mvtmagasin) VALUES ({mm}) RETURNING no_mvtlig");
            Sql($"INSERT INTO mvtdet (no_mvtlig, no_article, qt_mvt, t_sens, paht) VALUES ({ml}, {m2}, 2, 1, 10)");
            // Ordered 20, delivered 7, cancelled 1: 20 − 7 − 1 = 12 still due.
            Commande(s2, 20, 7, 1, Coll);
        }

        /// <summary>
        /// Detail adds Taille to the Saisie levels; both are stored in entplan as their int values.
        /// </summary>
        private const ElementDeSaisie Detail = ElementDeSaisie.Rayon | ElementDeSaisie.Famille | ElementDeSaisie.SousFamille | ElementDeSaisie.Taille;
        private const ElementDeSaisie Saisie = ElementDeSaisie.Rayon | ElementDeSaisie.Famille | ElementDeSaisie.SousFamille;

        /// <summary>
        /// Un plan créé par le réplicateur, ses lignes remplies
        /// </summary>
        private string Plan(int maj)
        {
            // Each plan is built on its own fresh data set.
            Donnees();
            InstructionInsert entete = new InstructionInsert("entplan", new Field("libelle", "essai"), new Field("no_collection", Coll), new Field("no_collectionref", Ref),
                new Field("niveaudetail", (int)Detail), new Field("niveausaisie", (int)Saisie), new Field("filtrexml", ""), new Field("maj", maj));
            entete.Instructions.Add(new InstPlantAchat(""));
            // The newest entplan key is taken as the plan just created. Null is returned when the
            // replicator answers anything but 250.
            return SGBDM.SendToReplicateur(new ProgressTraitment(), RepCommon.Constantes.RepPriorities.Standard, new Instructions { entete }).AnswerCode == 250
                ? Sql($"SELECT max(no_entplan) FROM entplan") : null;
        }

        /// <summary>
        /// A row's data holds one value per column plus the key at index Columns.Count; Texte reads
        /// either.
        /// </summary>
        private static string Texte(BListView liste, int ligne, int colonne) => Convert.ToString(liste.Items[ligne].data[colonne].donnee);

        [Fact]
        public void MenuOpensPlansCreatedWithParamPlanAchatThenDefault()
        {
            Donnees();
            ToolStripMenuItem achats = Attend(() => Ui(() => _F.Fenetre.MainMenuStrip.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == "&Achats")));
            // The first entry of the Achats menu opens the plan list.
            Ui(() => achats.DropDownItems[0].PerformClick());
            PlanDAchat liste = Fenetre<PlanDAchat>();
            Assert.Equal("Plans d'Achats", liste.Text);
            Ui(() => Champ<VegaControl.VButton>(liste, "vButtonCreate").PerformClick());
            ParamPlanAchat param = Fenetre<ParamPlanAchat>();
            string libelle = "plan " + Guid.NewGuid().ToString("N");
            Ui(() =>
            {
                Champ<TextBox>(param, "vLibelle").Text = libelle;
                foreach (string nom in new[] { "vCollection", "vCollectionRef" })
                {
                    ComboBox c = Champ<ComboBox>(param, nom);
                    // Combo items expose a public No field, which is matched against the
                    // collection keys.
                    c.SelectedItem = c.Items.Cast<object>().First(i => i.GetType().GetField("No").GetValue(i).Equals(nom == "vCollection" ? Coll : Ref));
                }
                CheckedListBox detail = Champ<CheckedListBox>(param, "vDetail"), saisie = Champ<CheckedListBox>(param, "vSaisie");
                for (int i = 0; i < detail.Items.Count; i++)
                {
                    // The loop indexes saisie with detail's count, so the two lists must hold the
                    // same ElementDeSaisie items in the same order.
                    detail.SetItemChecked(i, (Detail & (ElementDeSaisie)detail.Items[i]) != 0);
                    saisie.SetItemChecked(i, (Saisie & (ElementDeSaisie)saisie.Items[i]) != 0);
                }
                Champ<Button>(param, "vOk").PerformClick();
            });
            Browse.Browse browse = Champ<Browse.Browse>(liste, "browse");
            int ligne = -1;
            // The lambda stores the row index of the new plan as a side effect while it polls.
            Attend(() => Ui(() => (ligne = browse.Items.FindIndex(i => Convert.ToString(i.data[0].donnee) == libelle)) >= 0 ? "" : null));
            string plan = Ui(() => Texte(browse, ligne, browse.Columns.Count));
            Assert.Equal(2, Ui(() => browse.Items[ligne].data[0].Apparence));
            // AND binds before OR. SF1 has two size rows (S, M), and R2's only sous-famille SF3
            // has one row without size: 2 + 1 = 3.
            Assert.Equal("3", Sql($"SELECT count(*) FROM detplan WHERE no_entplan = {plan} AND no_sous_famille = {SF1} OR no_entplan = {plan} AND no_rayon = {R2}"));
            Ui(() => { browse.Selected = ligne; Champ<VegaControl.VButton>(liste, "vDefaut").PerformClick(); });
            // The default plan is saved per profile, under the buyer's profile.
            Attend(() => Sql($"SELECT params_value FROM params_profil WHERE no_profil = {_F.Profil} AND params_key = 'PlanAchatDefaut'") == plan ? "" : null);
            // le choix vaut aussitôt : plan par défaut du poste, couleur de la liste
            Attend(() => Ui(() => InfoPlan.PlanAchatDefaut == plan && browse.Items[browse.Items.FindIndex(i => Convert.ToString(i.data[0].donnee) == libelle)].data[0].Apparence == 5 ? "" : null));
            Ui(() => liste.Close());
        }

        private SaisiePLan Ouvre(string plan)
        {
            // The window is shown owned by the main window, and it is created on the window
            // thread.
            SaisiePLan saisie = Ui(() => { SaisiePLan s = new SaisiePLan(plan); s.ShowOwned(_F.Fenetre); return s; });
            // Loading is done once the data list has its 13 rows.
            Attend(() => Ui(() => Champ<BListView>(saisie, "bListDonnee").Items.Count == 13 ? "" : null));
            return saisie;
        }

        /// <summary>
        /// Selects the row whose key, stored past the visible columns, equals cle.
        /// </summary>
        private void Choisit(BListView liste, string cle) => Ui(() => liste.Selected = liste.Items.FindIndex(i => Convert.ToString(i.data[liste.Columns.Count].donnee) == cle));

        [Fact]
        public void SaisiePLanShowsFiguresCascadesSavesRowSevenAndSteps()
        {
            string plan = Plan(0);
            SaisiePLan saisie = Ouvre(plan);
            BListView donnee = Champ<BListView>(saisie, "bListDonnee"), total = Champ<BListView>(saisie, "bListDonneeT"), info2 = Champ<BListView>(saisie, "bListInfo2");
            BrowseRetract rayon = Champ<BrowseRetract>(saisie, "bRayon"), famille = Champ<BrowseRetract>(saisie, "bFamille"), sf = Champ<BrowseRetract>(saisie, "bRfs");
            // R2 has only F3, and choosing it cascades to F3 and then to SF3. Going back to R1
            // lands on F1 and SF1, with data reloaded (starting stock 5).
            Choisit(rayon, R2);
            Attend(() => Ui(() => famille.Items.Count == 1 && Convert.ToString(famille.ChampDeReference) == F3 && Convert.ToString(sf.ChampDeReference) == SF3 ? "" : null));
            Choisit(rayon, R1);
            Attend(() => Ui(() => Convert.ToString(famille.ChampDeReference) == F1 && Convert.ToString(sf.ChampDeReference) == SF1 && Texte(donnee, 0, 2) == "5" ? "" : null));
            // SF1 : stock début 5, stock fin 5 + 30 - 15 = 20, ventes 15 ; performance 15 / (15 + 20), rotations (5 + 20) / 15
            Assert.Equal(new[] { "5", "30", "30", "15", "3", "20" }, Ui(() => Enumerable.Range(0, 6).Select(l => Texte(donnee, l, 2)).ToArray()));
            Assert.Equal(string.Format("{0:p}", 15m / 35m), Ui(() => Texte(donnee, 6, 2)));
            // Rotations are compared as an exact decimal: (5 + 20) / 15.
            Assert.Equal(25m / 15m, Ui(() => (decimal)info2.Items[0].data[4].donnee));
            // The totals list shows 0 on the entry row before anything is typed.
            Assert.Equal("0", Ui(() => Texte(total, 7, 2)));

            // Row 7 is the entry row. Each value is typed into the visible editor and confirmed
            // with Enter.
            Ui(() => { donnee.Selected = 7; donnee.EditPremiereCase(); });
            foreach (string valeur in new[] { "400", "40" })
                Ui(() =>
                {
                    AvRControl editeur = donnee.ControlSaisies.First(c => c.Visible);
                    editeur.Text = valeur;
                    // OnKeyDown is protected on Control, so it is called through reflection to
                    // fake the Enter key.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editeur, new object[] { new KeyEventArgs(Keys.Enter) });
                });
            Assert.Equal(40m, Ui(() => donnee.Items[7].data[2].donnee));
            // vSuivant saves the entry. The two SF1 detplan rows (S, M) then hold qtesai summing
            // to 80 and a pasai of 400, and the totals row shows 40.
            Ui(() => Champ<Button>(saisie, "vSuivant").PerformClick());
            Attend(() => Sql($"SELECT sum(qtesai) FROM detplan WHERE no_entplan = {plan} AND no_sous_famille = {SF1}") == "80" ? "" : null);
            Assert.Equal("400", Sql($"SELECT max(pasai) FROM detplan WHERE no_entplan = {plan} AND no_sous_famille = {SF1}"));
            Attend(() => Ui(() => Texte(total, 7, 2) == "40" ? "" : null));
            // After the save the screen has moved on to another rayon, and vPrecedent brings back
            // R1/SF1 with the 40.
            string ailleurs = Ui(() => Convert.ToString(rayon.ChampDeReference));
            Assert.NotEqual(R1, ailleurs);
            Ui(() => Champ<Button>(saisie, "vPrecedent").PerformClick());
            Attend(() => Ui(() => Convert.ToString(rayon.ChampDeReference) == R1 && Convert.ToString(sf.ChampDeReference) == SF1 && Texte(donnee, 7, 2) == "40" ? "" : null));
            Assert.True(Ui(() => donnee.SaisieBox));
            Ui(() => saisie.Close());

            // As the reader, the saved 40 is visible, but editing shows no editor and vBAuto stays
            // disabled; finally restores the buyer even on failure.
            Connecte(_F.Lecteur);
            try
            {
                saisie = Ouvre(plan);
                donnee = Champ<BListView>(saisie, "bListDonnee");
                Choisit(Champ<BrowseRetract>(saisie, "bRayon"), R1);
                Attend(() => Ui(() => Texte(donnee, 7, 2) == "40" ? "" : null));
                Ui(() => { donnee.Selected = 7; donnee.EditPremiereCase(); });
                Assert.False(Ui(() => donnee.SaisieBox || donnee.ControlSaisies.Any(c => c.Visible) || Champ<Button>(saisie, "vBAuto").Enabled));
                Ui(() => saisie.Close());
            }
            finally
            {
                Connecte(_F.Acheteur);
            }
        }

        [Fact]
        public void SaisieAutoFillsEntriesFromOrdersAndMarksThePlanReady()
        {
            string plan = Plan(0);
            SaisieAuto auto = Ui(() => { SaisieAuto a = new SaisieAuto(Saisie, plan); a.ShowOwned(_F.Fenetre); return a; });
            Ui(() =>
            {
                // The entries are taken from orders at 50%. SF1 ordered 30 S gives 15 and 15 × 10
                // = 150, SF2 ordered 10 gives 5 and 50, and SF3 with no order gives 0.
                Champ<VegaControl.AvComboBoxEnum>(auto, "avTypeReport").SelectedItem = ListReport.Commande;
                Champ<RadioButton>(auto, "vP100").Checked = true;
                Champ<NumericUpDown>(auto, "vNP100").Value = 50;
                Champ<Button>(auto, "vOk").PerformClick();
            });
            // Plan(0) starts with maj 0; the automatic fill sets maj to 2.
            Attend(() => Sql($"SELECT maj FROM entplan WHERE no_entplan = {plan}") == "2" ? "" : null);
            Assert.Equal("15|150", Sql($"SELECT max(qtesai) || '|' || max(pasai) FROM detplan WHERE no_entplan = {plan} AND no_sous_famille = {SF1}"));
            Assert.Equal("5|50", Sql($"SELECT max(qtesai) || '|' || max(pasai) FROM detplan WHERE no_entplan = {plan} AND no_sous_famille = {SF2}"));
            Assert.Equal("0", Sql($"SELECT max(qtesai) FROM detplan WHERE no_entplan = {plan} AND no_sous_famille = {SF3}"));
        }

        [Fact]
        public void SaisieAutoWhoseSaveIsCancelledDoesNotCloseWithOk()
        {
            SaisieAuto auto = Ui(() => { SaisieAuto a = new SaisieAuto(Saisie, Plan(0)); a.ShowOwned(_F.Fenetre); return a; });
            // The window is already loaded when the link is cut, so only the save meets the closed
            // link.
            SGBDM.Replicateur.Close();
            try
            {
                // sans lien, l'enregistrement est annulé : la fenêtre se ferme sans OK
                Assert.NotEqual(DialogResult.OK, Ui(() => { Champ<Button>(auto, "vOk").PerformClick(); auto.Close(); return auto.DialogResult; }));
            }
            finally
            {
                Connecte(_F.Acheteur);
            }
        }

        [Fact]
        public void CalculPlanRecomputesInProgressAndInfoPlanShowsOpenToBuy()
        {
            string plan = Plan(0);
            // The entries are written straight to the table, without the entry screen.
            Sql($"UPDATE detplan SET qtesai = 40, pasai = 400 WHERE no_entplan = {plan} AND no_sous_famille = {SF1}");
            Sql($"UPDATE detplan SET qtesai = 10, pasai = 100 WHERE no_entplan = {plan} AND no_sous_famille = {SF2}");
            Form hote = Ui(() => { Form f = new Form(); f.Controls.Add(new InfoPlan { Dock = DockStyle.Fill }); f.Show(_F.Fenetre); return f; });
            // un plan pas prêt : le refus du code, rien d'écrit
            Exception refus = null;
            // With maj still 0 the callback receives an exception; the callback stores it and sets
            // the flag it is handed.
            Ui(() => InfoPlan.CalculPlan(hote, plan, (DesignProgress.Traitment s, Exception e, ref bool h) => { refus = e; h = true; }));
            Assert.Equal(0x01000061, Attend(() => refus as logger.UEG_Exception).UError.IdErr);
            // After the refusal, the in-progress and remaining-order columns still sum to 0.
            Assert.Equal("0", Sql($"SELECT sum(qteencours + qterestcde) FROM detplan WHERE no_entplan = {plan}"));
            Sql($"UPDATE entplan SET maj = 2 WHERE no_entplan = {plan}");
            bool fini = false;
            // fini becomes true only when the callback reports no exception.
            Ui(() => InfoPlan.CalculPlan(hote, plan, (DesignProgress.Traitment s, Exception e, ref bool h) => fini = e == null));
            Attend(() => fini ? "" : null);
            // The S row gets 7 received in the plan collection, 20 − 7 − 1 = 12 still ordered, and
            // 12 × 10 = 120.
            Assert.Equal("7|12|120", Sql($"SELECT qteencours || '|' || qterestcde || '|' || parestcde FROM detplan WHERE no_entplan = {plan} AND no_libtaille = {TS}"));
            // The M row counts the 2 transferred units, worth 2 × 10 = 20.
            Assert.Equal("2|20", Sql($"SELECT qteencours || '|' || paencours FROM detplan WHERE no_entplan = {plan} AND no_libtaille = {TM}"));

            // The default plan is set directly before LecturePlan runs.
            InfoPlan.PlanAchatDefaut = plan;
            Ui(() => InfoPlan.LecturePlan(hote, plan, "", DateTime.MinValue, "", "", SF1, "", "", "", "", "", "", "", ""));
            BListView droits = (BListView)Ui(() => hote.Controls[0].Controls.Find("bListDonnee", true)[0]);
            // droits 40, réalisé 7 + 2, reliquat 12 : reste 19
            Attend(() => Ui(() => Texte(droits, 0, 2) == "40" ? "" : null));
            // Rows 0, 1, 2 and 4 read 40 entered, 40 − 9 − 12 = 19 left, 12 remaining on order,
            // and 7 + 2 = 9 done.
            Assert.Equal(new[] { "40", "19", "12", "9" }, Ui(() => new[] { 0, 1, 2, 4 }.Select(l => Texte(droits, l, 2)).ToArray()));
            // tout le plan, sans sous-famille : droits 40 + 10, reste 50 - 9 - 12
            Ui(() => InfoPlan.LecturePlan(hote, plan, "", DateTime.MinValue, "", "", "", "", "", "", "", "", "", "", ""));
            Attend(() => Ui(() => Texte(droits, 0, 2) == "50" ? "" : null));
            // The whole plan: 50 − 9 − 12 = 29.
            Assert.Equal("29", Ui(() => Texte(droits, 1, 2)));
            Ui(() => hote.Close());
        }

        [Fact]
        public void ParamPlanAchatShowsAxisNamesStoredFilterAndCalculButton()
        {
            string plan = Plan(0);
            // Both labels are inserted only when missing, so reruns reuse them; 'zz' is the one
            // stored in the filter.
            Sql("INSERT INTO categorie2 (libelle) SELECT l FROM (VALUES ('zy'), ('zz')) AS v(l) WHERE NOT EXISTS (SELECT 1 FROM categorie2 WHERE libelle = l)");
            string cat = Sql("SELECT max(no_categorie2) FROM categorie2 WHERE libelle = 'zz'");
            // One criterion on no_categorie2 with that key, serialised to XML and stored in the
            // plan.
            string xml = new ExtractionWindow.FrontEndFilterComponent.Filtre { Criteres = { new ExtractionWindow.FrontEndFilterComponent.Critere { Id = "no_categorie2", Valeurs = { cat } } } }.ToXml();
            Sql($"UPDATE entplan SET filtrexml = '{xml}' WHERE no_entplan = {plan}");
            ParamPlanAchat param = Ui(() => { ParamPlanAchat p = new ParamPlanAchat(plan); p.Show(_F.Fenetre); return p; });
            ListBox criteres = Champ<ListBox>(Champ<ExtractionWindow.FiltersControl>(param, "vFiltre"), "_Criteres");
            CheckedListBox valeurs = Champ<CheckedListBox>(Champ<ExtractionWindow.FiltersControl>(param, "vFiltre"), "_Valeurs");
            Attend(() => Ui(() => criteres.Items.Count > 0 ? "" : null));
            Assert.Equal(new[] { "Rayon", "Rayon" }, Ui(() => new[] { criteres.GetItemText(criteres.Items[0]), Champ<CheckedListBox>(param, "vDetail").GetItemText(Champ<CheckedListBox>(param, "vDetail").Items[0]) }));
            // la valeur gardée, dernière de la liste, se dessine cochée à l'écran (choisie une fois la fenêtre dessinée)
            Func<ListBox, int, string> sombre = (liste, index) => Ui(() =>
            {
                liste.Update();
                Rectangle r = liste.RectangleToScreen(liste.GetItemRectangle(index));
                using (Bitmap image = new Bitmap(r.Height, r.Height))
                {
                    Graphics.FromImage(image).CopyFromScreen(r.Location, Point.Empty, image.Size);
                    return Enumerable.Range(0, r.Height * r.Height).Any(i => image.GetPixel(i % r.Height, i / r.Height).GetBrightness() < 0.3) ? "" : null;
                }
            });
            Attend(() => sombre(criteres, 0));
            // Selecting the Category2 criterion fills the values list, whose last item is the
            // stored value.
            Ui(() => criteres.SelectedItem = ElementDeSaisie.Category2);
            Attend(() => sombre(valeurs, Ui(() => valeurs.Items.Count) - 1));
            // l'onglet des droits : le panneau tient dans la page, au-dessus du bouton du calcul
            TabPage droits = Ui(() => { VegaControl.VTabControl onglets = Champ<VegaControl.VTabControl>(param, "vTabControl1"); onglets.SelectedIndex = 1; return onglets.TabPages[1]; });
            Attend(() => Ui(() => droits.ClientRectangle.Contains(droits.Controls.OfType<InfoPlan>().First().Bounds) && droits.Controls.OfType<InfoPlan>().First().Bottom < droits.Controls["vCalcul"].Top ? "" : null));
            // une sous-famille à tailles : le graphique s'ouvre à droite, la liste garde ses quatre colonnes (120 + 3 × 90)
            Sql($"UPDATE entplan SET maj = 2 WHERE no_entplan = {plan}");
            InfoPlan.PlanAchatDefaut = plan;
            ComboBox sousFamille = Ui(() => (ComboBox)droits.Controls["vSousFamille"]);
            string libelle = Sql($"SELECT libelle FROM sous_famille WHERE no_sous_famille = {SF1}");
            Ui(() => sousFamille.SelectedIndex = sousFamille.FindStringExact(libelle));
            SplitContainer split = Ui(() => (SplitContainer)droits.Controls.OfType<InfoPlan>().First().Controls[0]);
            Attend(() => Ui(() => !split.Panel2Collapsed && split.Panel2.Width > 0 ? "" : null));
            Assert.True(Ui(() => split.Panel1.Controls[0].Width) >= 390);
            Ui(() => param.Close());
        }

        [Fact]
        public void SizeGraphDrawsBarsLinesAndPies()
        {
            string plan = Plan(0);
            SaisiePLan saisie = Ouvre(plan);
            GraphStat.Statistique graphe = Champ<GraphStat.Statistique>(saisie, "statGraph1");
            Choisit(Champ<BrowseRetract>(saisie, "bRayon"), R1);
            // The graph is ready at 8 series whose first has one point per SF1 size.
            Attend(() => Ui(() => graphe.Stat.NbSerie == 8 && graphe.Stat.Series.First().Count == 2 ? "" : null));
            Assert.Equal(new[] { "S", "M" }, Ui(() => graphe.Stat.Series.First().Select(d => d.Legende).ToArray()));
            Func<string[]> dessine = () => Ui(() =>
            {
                using (Bitmap image = new Bitmap(600, 300))
                {
                    // Paints into an off-screen 600 × 300 bitmap and returns the tooltip texts
                    // gathered by that paint.
                    graphe.Graph.OnPaint(Parametre.CurrentUser.Params, new Rectangle(0, 0, 600, 300), Graphics.FromImage(image));
                    return graphe.Graph.ListInfoToolTips.Select(t => t.Texte).ToArray();
                }
            });
            // The first paint may come before the figures arrive, so this waits for the starting
            // stock tooltip.
            Attend(() => dessine().Any(t => t.StartsWith("Stock début : 5")) ? "" : null);
            // An extra line series named Ventes totales is added and the graph rebuilt.
            Ui(() => { graphe.Stat._Representations.Add(new Representation { Name = "Ventes totales", TypeGraph = TypeGraphSerie.Ligne }); graphe.EndGraph(); });
            Assert.Equal(7, Ui(() => graphe.Stat.NbCoteACote));
            // Either decimal separator is accepted, since the tooltip follows the current culture.
            Assert.Contains(dessine(), t => t == "Ventes totales : 3.00" || t == "Ventes totales : 3,00");
            Ui(() => graphe.Graph.Camembert = true);
            // In pie mode the tooltips show the received plus transferred total of 30.
            Assert.Contains(dessine(), t => t.StartsWith("Reçus + Transférés : 30"));
            Ui(() => saisie.Close());
        }
    }
}
