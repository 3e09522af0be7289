/*
 * Drives the Clients module of the desktop client. A fixture grants rights and connects the main
 * window to the test daemon. Each test creates its data with SQL, opens forms through the menu or
 * directly, fills and validates record forms, and checks both the lists shown and the rows stored.
 * All control access goes through Ui, which invokes on the main window's thread, and Attend is
 * given helpers that return null until a form appears or closes. Barcode reading runs through the
 * modules' own handlers or through a given plugin hook.
 */
using Listes;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Clients;
using DesignProgress;
using LectureCodeBarres;
using LienSGBDM;
using PlugIns;
using PlugIns.Addons.PluginComportement;
using RepGestionSQL;
using TemplateObjet.API;
using Xunit;

using static Vega.Tests.TestDatabase;

namespace Vega.Tests
{
    /// <summary>
    /// Le poste connecté, l'utilisateur ayant les droits des clients, sauf celui des mouvements des cartes
    /// </summary>
    public class ClientsFixture : ClientFixture
    {
        public ClientsFixture()
        {
            // The rights are granted to the profile of the test user; the card movement right is
            // left out, which the last test checks.
            TestDatabase.Exec((SqlConnectionsPool)TestDatabase.Contexte().Pool, "INSERT INTO profil_droit SELECT u.no_profil, d FROM utilisateur u, unnest(ARRAY['Droit_Creer_Client', " +
                "'Droit_Modif_Client', 'Droit_ImpHist_Compte_Client', 'Droit_LiaisonCarte', 'Droit_AssocCarteClient', 'Droit_Planifier', 'Droit_Affichage_BonClient', " +
                $"'Droit_ModifForme_ParametrClient', 'Droit_ModifForme_ParametrClientChequeAuto']) AS d WHERE u.login = '{Login}'");
            ManualResetEvent connecte = new ManualResetEvent(false);
            // The handler is attached before connecting, so a connection event raised at once is
            // not missed.
            Connexion.EvConnection += (sender, e) => connecte.Set();
            // Connect is queued on the window's thread with BeginInvoke, and the wait below allows
            // up to 20 seconds for the event.
            Fenetre.BeginInvoke((Action)(() => Connexion.Connect(Login, "secret", "127.0.0.1", Daemon.Port)));
            Assert.True(connecte.WaitOne(20000));
        }
    }

    /// <summary>
    /// 002 et 007 : le module Clients dans le poste (listes, fiches, onglets, actions, lecture des codes) et le code Ralvemex
    /// </summary>
    [Collection("SGBDM.Replicateur")]
    public class ClientsModuleTests : IClassFixture<ClientsFixture>
    {
        /// <summary>
        /// One shared generator for Chiffres, so codes drawn one after another do not repeat a
        /// seed.
        /// </summary>
        private static readonly Random _Hasard = new Random();
        private readonly ClientsFixture _F;

        public ClientsModuleTests(ClientsFixture fixture)
        {
            _F = fixture;
        }

        /// <summary>
        /// Runs f on the main window's thread through Invoke and casts back its result, since
        /// controls may only be touched there.
        /// </summary>
        private T Ui<T>(Func<T> f) => (T)_F.Fenetre.Invoke(f);

        private void Ui(Action a) => _F.Fenetre.Invoke(a);

        /// <summary>
        /// Returns null until a visible form of that type name, other than autre, is open; autre
        /// lets a second ListeClients be found while the first is still shown.
        /// </summary>
        private Form Fenetre(string type, Form autre = null) => Attend(() => Ui(() => Application.OpenForms.Cast<Form>().ToArray()
            .FirstOrDefault(f => f.Visible && f.GetType().Name == type && f != autre)));

        /// <summary>
        /// Searches the whole control tree by name; First throws when the control does not exist.
        /// </summary>
        private static T Ctl<T>(Control parent, string nom) where T : Control => (T)parent.Controls.Find(nom, true).First();

        private void Clique(Control parent, string bouton) => Ui(() => Ctl<Button>(parent, bouton).PerformClick());

        /// <summary>
        /// Follows the menu texts level by level, &amp; markers included, and clicks the last item;
        /// an empty path leaves item null.
        /// </summary>
        private void Menu(params string[] chemin) => Ui(() =>
        {
            ToolStripItemCollection items = _F.Fenetre.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string niveau in chemin)
                items = (item = items.OfType<ToolStripMenuItem>().First(i => i.Text == niveau)).DropDownItems;
            item.PerformClick();
        });

        /// <summary>
        /// Remplit les champs de la fiche ouverte (nom, valeur… ; "true" ou "false" : une case à cocher), la valide et attend sa fermeture
        /// </summary>
        private void Fiche(params string[] champs)
        {
            // Waits for the record form before filling it.
            Form fiche = Fenetre("BrowseRecordFormTemplateContainer");
            Ui(() =>
            {
                // The arguments come in name and value pairs, so an odd count throws; a value that
                // parses as a bool goes to a checkbox, any other to a text box.
                for (int i = 0; i < champs.Length; i += 2)
                    if (bool.TryParse(champs[i + 1], out bool oui))
                        Ctl<CheckBox>(fiche, champs[i]).Checked = oui;
                    else
                        Ctl<TextBox>(fiche, champs[i]).Text = champs[i + 1];
            });
            Clique(fiche, "Valider");
            // Returns only once the form is no longer visible, after Valider has been processed.
            Attend(() => Ui(() => fiche.Visible ? null : ""));
        }

        /// <summary>
        /// The text of one column for every row, in display order.
        /// </summary>
        private string[] Lignes(Browse.Browse liste, int colonne = 0) => Ui(() => liste.Items.Select(i => i.data[colonne].Text).ToArray());

        /// <summary>
        /// The first control of the tab with that title is taken as a ListeTable, and its list is
        /// returned.
        /// </summary>
        private Browse.Browse Onglet(Form fenetre, string titre) => Ui(() => ((ListeTable)Ctl<TabControl>(fenetre, "conteneurTabForm").TabPages.Cast<TabPage>().First(p => p.Text == titre).Controls[0]).Liste);

        /// <summary>
        /// Each call opens a new context on the test database.
        /// </summary>
        private static long Sql(string sql) => TestDatabase.Long(TestDatabase.Contexte(), sql);

        private static string Chiffres(int n) => string.Concat(Enumerable.Range(0, n).Select(i => _Hasard.Next(10)));

        /// <summary>
        /// Un client, son adresse, son membre, sa carte et ses achats en compte (40 + 2,5) ; rend son membre
        /// </summary>
        private static long Client(string nom, string code)
        {
            long adresse = Sql("INSERT INTO adresses (adresse1, code_postal, ville) VALUES ('1 rue des Lilas', '75001', 'Paris') RETURNING no_adresses");
            long client = Sql($"INSERT INTO familleclient (libelle, no_adresses) VALUES ('{nom}', {adresse}) RETURNING no_familleclient");
            long membre = Sql($"INSERT INTO membre (nom, prenom, no_familleclient) VALUES ('{nom}', 'jean', {client}) RETURNING no_membre");
            long carte = Sql($"INSERT INTO carte (no_membre) VALUES ({membre}) RETURNING no_carte");
            Sql($"INSERT INTO codecarte VALUES ({carte}, {Sql($"INSERT INTO code (code) VALUES ('{code}') RETURNING no_code")}) RETURNING no_carte");
            // Two purchases of 40 and 2.5, which the balance test expects to see as 42.5.
            Sql($"INSERT INTO compteachat (no_membre, libelle, montant) VALUES ({membre}, 'achat', 40), ({membre}, 'achat', 2.5) RETURNING no_membre");
            return membre;
        }

        /// <summary>
        /// cli followed by ten hex characters of a new GUID.
        /// </summary>
        private static string Nom() => "cli" + Guid.NewGuid().ToString("N").Substring(0, 10);

        [Fact]
        public void FicheClientsListsTheClientsAndItsTabsShowTheSelectedClient()
        {
            string nom = Nom(), code = Chiffres(13);
            Client(nom, code);
            Menu("&Clients", "&Fiche clients");
            Form liste = Fenetre("ListeClients");
            Browse.Browse clients = Ui(() => Ctl<ListeTable>(liste, "Clients").Liste);
            int ligne = Array.IndexOf(Lignes(clients), nom);
            // Selecting the client's row drives the tabs, which then show only that client's
            // member, card, address and purchases.
            Ui(() => clients.Selected = ligne);
            Assert.Equal(new[] { nom }, Lignes(Onglet(liste, "Membres")));
            Assert.Equal(new[] { code }, Lignes(Onglet(liste, "Cartes")));
            Assert.Equal(new[] { "1 rue des Lilas" }, Lignes(Onglet(liste, "Adresses")));
            // Column 1 of the purchases tab shows the purchase label.
            Assert.Equal(new[] { "achat", "achat" }, Lignes(Onglet(liste, "Comptes achats"), 1));
            Ui(() => liste.Close());
        }

        [Fact]
        public void ClientAndMemberAreCreatedAndModifiedThroughTheServer()
        {
            string nom = Nom();
            // The list is opened directly rather than through the menu, owned by the main window.
            Form liste = Ui(() => { ListeClients l = new ListeClients(); l.Show(_F.Fenetre); return l; });
            ListeTable table = Ui(() => Ctl<ListeTable>(liste, "Clients"));
            Browse.Browse clients = table.Liste;
            Clique(table, "Creer");
            Fiche("libelle", nom, "nom", "Martin", "prenom", "paul", "ville", "Lyon");
            // One record form must have created the client, its address and its member together.
            Assert.Equal(1, Sql($"SELECT count(*) FROM familleclient f JOIN adresses a USING (no_adresses) JOIN membre m USING (no_familleclient) WHERE f.libelle = '{nom}' AND a.ville = 'Lyon' AND m.nom = 'Martin'"));
            Ui(() => clients.Selected = Array.IndexOf(Lignes(clients), nom));
            Clique(table, "Modifier");
            Fiche("libelle", nom + "-modifié");
            Assert.Contains(nom + "-modifié", Lignes(clients));

            Browse.Browse membres = Onglet(liste, "Membres");
            // The Creer button of the members tab sits in the ListeTable that is the list's
            // parent.
            Clique(Ui(() => membres.Parent), "Creer");
            Fiche("nom", "Dupont", "prenom", "anne");
            Assert.Equal(new[] { "Dupont", "Martin" }, Lignes(membres));
            Ui(() => membres.Selected = 0);
            Clique(Ui(() => membres.Parent), "Modifier");
            Fiche("nom", "Durand");
            Assert.Equal(new[] { "Durand", "Martin" }, Lignes(membres));
            Ui(() => liste.Close());
        }

        [Fact]
        public void MembersAreCreatedOnlyForASavedAndSelectedClient()
        {
            string nom = Nom();
            Client(nom, Chiffres(13));
            Form liste = Ui(() => { ListeClients l = new ListeClients(); l.Show(_F.Fenetre); return l; });
            ListeTable table = Ui(() => Ctl<ListeTable>(liste, "Clients"));
            Button creer = Ui(() => Ctl<Button>(Onglet(liste, "Membres").Parent, "Creer"));
            // The member tab's Creer is disabled until a client is selected, and again once the
            // selection is cleared with -1.
            Assert.False(Ui(() => creer.Enabled));
            Ui(() => table.Liste.Selected = Array.IndexOf(Lignes(table.Liste), nom));
            Assert.True(Ui(() => creer.Enabled));
            Ui(() => table.Liste.Selected = -1);
            Assert.False(Ui(() => creer.Enabled));

            Clique(table, "Creer");
            Form fiche = Fenetre("BrowseRecordFormTemplateContainer");
            // In the form of a client not yet saved, the button for creating members is disabled.
            Assert.False(Ui(() => Ctl<Button>(fiche, "Creer").Enabled));
            Ui(() => { fiche.Close(); liste.Close(); });
        }

        [Fact]
        public void BalanceCardTypesAutomaticVouchersAndCards()
        {
            string nom = Nom(), code = Chiffres(13);
            Client(nom, code);
            Menu("&Clients", "&Balance clients");
            Form balance = Fenetre("BalanceClients");
            Browse.Browse soldes = Ui(() => Ctl<Browse.Browse>(balance, "Liste"));
            // Column 1 of the balance, parsed with the invariant culture, holds the 40 + 2.5 of
            // the two purchases.
            Assert.Equal(42.5m, decimal.Parse(Lignes(soldes, 1)[Array.IndexOf(Lignes(soldes), nom)], System.Globalization.CultureInfo.InvariantCulture));

            Menu("&Clients", "F&idélisation", "&Type des cartes");
            Form types = Fenetre("ParamTypeCarte");
            Clique(types, "Creer");
            Fiche("libelle", nom, "interne", "true");
            Assert.Contains(nom, Lignes(Ctl<Browse.Browse>(types, "Liste")));
            Assert.Equal(1, Sql($"SELECT count(*) FROM typecarte WHERE libelle = '{nom}' AND interne"));

            Menu("&Clients", "F&idélisation", "&Bons de remise en automatique en fin de ticket");
            Form bons = Fenetre("ChAuto");
            Clique(bons, "Creer");
            // The amount is typed with a decimal comma and must be stored as 7.5.
            Fiche("libelle", nom, "seuil", "100", "montant", "7,5");
            Assert.Equal(1, Sql($"SELECT count(*) FROM chequeauto WHERE libelle = '{nom}' AND seuil = 100 AND montant = 7.5"));

            Menu("&Clients", "F&idélisation", "&Liste des cartes");
            Form cartes = Fenetre("AllCartes");
            Browse.Browse liste = Ui(() => Ctl<Browse.Browse>(cartes, "Liste"));
            Ui(() => liste.Selected = Array.IndexOf(Lignes(liste), code));
            Clique(cartes, "Modifier");
            Fiche("code", code + "1");
            Assert.Contains(code + "1", Lignes(liste));
            Ui(() => { balance.Close(); types.Close(); bons.Close(); cartes.Close(); });
        }

        [Fact]
        public void SelectionActionsOpenTheSelectedClientsAndModifyThemAll()
        {
            string[] noms = { Nom(), Nom() };
            foreach (string nom in noms)
                Client(nom, Chiffres(13));
            Form liste = Ui(() => { ListeClients l = new ListeClients(); l.Show(_F.Fenetre); return l; });
            Browse.Browse clients = Ui(() => Ctl<ListeTable>(liste, "Clients").Liste);
            Ui(() =>
            {
                clients.Selected = Array.IndexOf(Lignes(clients), noms[0]);
                ((List<int>)typeof(BListView).GetField("_MultiSelect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(clients)).Add(Array.IndexOf(Lignes(clients), noms[1]));
            });
            ToolStripItemCollection actions = Ui(() => Ctl<Button>(liste, "Actions").ContextMenuStrip.Items);
            // Exactly two actions, in this order.
            Assert.Equal(new[] { "Fiche clients", "Modification massive des clients" }, Ui(() => actions.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));

            Ui(() => actions[0].PerformClick());
            // The new ListeClients must be a form other than the list already open.
            Form choisis = Fenetre("ListeClients", liste);
            Assert.Equal(noms.OrderBy(n => n), Lignes(Ui(() => Ctl<ListeTable>(choisis, "Clients").Liste)).OrderBy(n => n));

            Ui(() => actions[1].PerformClick());
            Form masse = Fenetre("ModificationMassif");
            // Field index 2 is the one the assertions below show to be the city.
            Ui(() => { Ctl<ComboBox>(masse, "Champ").SelectedIndex = 2; Ctl<TextBox>(masse, "Valeur").Text = "Nantes"; });
            Clique(masse, "Appliquer");
            Attend(() => Ui(() => masse.Visible ? null : ""));
            Assert.Equal(2, Sql($"SELECT count(*) FROM familleclient f JOIN adresses a USING (no_adresses) WHERE a.ville = 'Nantes' AND f.libelle IN ('{noms[0]}', '{noms[1]}')"));
            // Column 2 of the list shows the new city for both clients.
            Assert.Equal(new[] { "Nantes", "Nantes" }, noms.Select(n => Lignes(clients, 2)[Array.IndexOf(Lignes(clients), n)]));
            Ui(() => { liste.Close(); choisis.Close(); });
        }

        [Fact]
        public void PostcodePickerReturnsTheChosenPostcodeAndCityAndListsAllWithoutPostcode()
        {
            // A nine-digit code and a city name starting with saint- followed by a unique suffix.
            string cp = Chiffres(9), ville = "saint-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Sql($"INSERT INTO code_postal (code_poste, ville) VALUES ('{cp}', '{ville}') RETURNING no_code_postal");
            VerifCodesPostaux choix = Ui(() => { VerifCodesPostaux v = new VerifCodesPostaux(cp, "saint"); v.Show(_F.Fenetre); return v; });
            Browse.Browse liste = Ui(() => Ctl<Browse.Browse>(choix, "browseCheckCP"));
            Assert.Equal(new[] { cp }, Lignes(liste));
            Ui(() => liste.Selected = 0);
            Clique(choix, "vButtonTemplateSelect");
            Assert.Equal(cp, choix.CPtoSend);
            // The city comes back in its StylePrenom form, which begins with a capital Saint-.
            Assert.Equal(FormatString.StylePrenom(ville), choix.VilleToSend);
            Assert.StartsWith("Saint-", choix.VilleToSend);

            long avant = Sql("SELECT count(*) FROM code_postal");
            VerifCodesPostaux tous = Ui(() => { VerifCodesPostaux v = new VerifCodesPostaux("", null); v.Show(_F.Fenetre); return v; });
            int nombre = Ui(() => Ctl<Browse.Browse>(tous, "browseCheckCP").Items.Count);
            // With an empty code and a null city every postcode is listed; the range allows for
            // postcodes inserted by other tests in between.
            Assert.InRange(nombre, avant, Sql("SELECT count(*) FROM code_postal"));
            Ui(() => tous.Close());
        }

        /// <summary>
        /// Résout le code par les traitements des modules (ou par Hook) ; rend la lecture et sa réponse
        /// </summary>
        private (QueVeuxTuTA lecture, string reponse, bool[] fini) Lit(string code, IPluggable hook = null)
        {
            // An array so the completion handler can set the flag that callers later wait on
            // through Attend.
            bool[] fini = { false };
            QueVeuxTuTA lecture = new QueVeuxTuTA { ChampRecherche = code, Action = QueVeuxTu.TAction.Recherche, _Control = _F.Fenetre.MainMenuStrip };
            lecture.TraitmentCompleteEventHandler = (Traitment s, Exception e, ref bool traite) => fini[0] = true;
            string reponse = Ui(() =>
            {
                // Without a hook the modules' handlers resolve the code: pris when one takes it,
                // null otherwise.
                if (hook == null)
                    return lecture.Lancer() ? "pris" : null;
                PluginComportementEnvironment env = new PluginComportementEnvironment { Context = new object[] { lecture } };
                // With a hook, the plugin runs in an environment whose context holds the reading,
                // and its NoReturns value is the reply.
                hook.RunPlug(new PluginLectureCode(hook.GetType()), env);
                return env.NoReturns;
            });
            return (lecture, reponse, fini);
        }

        [Fact]
        public void StandardCodeHookOpensTheClientOfTheScannedCard()
        {
            string nom = Nom(), code = Chiffres(12);
            long membre = Client(nom, code);
            // The scan is a 0 followed by the twelve digits stored on the card.
            var (lecture, reponse, fini) = Lit("0" + code);
            Assert.Equal("pris", reponse);
            Form fiche = Fenetre("BrowseRecordFormTemplateContainer");
            Assert.Equal(nom, Ui(() => Ctl<TextBox>(fiche, "libelle").Text));
            // The card field shows the twelve stored digits, without the leading 0.
            Assert.Equal(code, Ui(() => Ctl<TextBox>(fiche, "carte").Text));
            Clique(fiche, "Annuler");
            Attend(() => fini[0] ? "" : null);
            // Once the form is cancelled and the reading completed, its information holds this
            // client's member.
            Assert.Equal(membre, lecture.Informations.Single().No_Membre);
        }

        [Fact]
        public void RalvemexHookCreatesAClientForAValid099CardOnly()
        {
            // The body is 99 plus nine digits (eleven characters); the check digit is computed
            // over the body with a leading 0, so ean has twelve characters and the scan thirteen.
            string corps = "99" + Chiffres(9), ean = corps + Ean13.CheckDigit("0" + corps);
            // The fake replaces the check digit at index 11 with the next digit modulo 10, for
            // example 7 becomes 8 and 9 becomes 0.
            string faux = corps + (char)('0' + (ean[11] - '0' + 1) % 10);
            // With a wrong check digit the Ralvemex hook gives no reply.
            Assert.Null(Lit("0" + faux, new Ralvemex.PluginCodeClient()).reponse);

            var (lecture, reponse, fini) = Lit("0" + ean, new Ralvemex.PluginCodeClient());
            // A valid card gives Attendre and opens a new-client form with the card already
            // filled.
            Assert.Equal("Attendre", reponse);
            Assert.Equal(ean, Ui(() => Ctl<TextBox>(Fenetre("BrowseRecordFormTemplateContainer"), "carte").Text));
            Fiche("libelle", "Ralvemex " + corps, "nom", "Petit");
            Attend(() => fini[0] ? "" : null);
            // The member returned by the reading is the one now holding the scanned card.
            Assert.Equal(Sql($"SELECT c.no_membre FROM carte c JOIN codecarte cc USING (no_carte) JOIN code co USING (no_code) WHERE co.code = '{ean}'"), lecture.Informations.Single().No_Membre);
        }

        [Fact]
        public void EntriesWithoutTheRightOrTheLicenceSpecificAreNotOffered()
        {
            Form liste = Ui(() => { ListeClients l = new ListeClients(); l.Show(_F.Fenetre); return l; });
            string[] onglets = Ui(() => Ctl<TabControl>(liste, "conteneurTabForm").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());
            Assert.Contains("Membres", onglets);
            // The card movement tab is missing because the fixture did not grant that right.
            Assert.DoesNotContain("Mouvements des cartes", onglets);
            Assert.Contains(PluginManager.DefaultManager.Plugins, p => p.Name == "Ralvemex");
            // Although the Ralvemex plugin is loaded, the only code-reading entry for the current
            // licence is Client.PluginCodeClient.
            Assert.Equal(new[] { typeof(Client.PluginCodeClient) }, PluginManager.DefaultManager.Entries<PluginLectureCode>(SGBDM.Replicateur.CurrentLicence).Select(e => e.HandlerType));
            Ui(() => liste.Close());
        }
    }
}
