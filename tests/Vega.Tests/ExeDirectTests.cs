/*
 * Runs the desktop client end to end against the test database and the replication daemon started
 * by the fixture. ClientFixture inserts a profile holding the Designer right, a user with password
 * 'secret' stored as a hex SHA-256, and profile parameters: three SQL links, debug logs written to
 * a per-run temporary folder, and no password prompt on reconnect. It then starts the client and
 * its main window. Tests reach the window only through Ui, which marshals each call onto the
 * window's thread. They wait for forms or rows through Attend, passing a function that returns
 * null until the condition holds. SGBDM.Replicateur, CurrentUser and the log system are static, so
 * the tests sit in the "SGBDM.Replicateur" collection and xUnit does not run them in parallel with
 * the rest of that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ExeDirect;
using IOLicence;
using LienSGBDM;
using logger;
using NetworkLayer;
using Parametre;
using PlugIns;
using RepClient;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

using static Vega.Tests.TestDatabase;

namespace Vega.Tests
{
    /// <summary>
    /// Empty form that both plugins open from their menu entries; tests find it by its runtime type
    /// name.
    /// </summary>
    public class FenetreEssai : Form
    {
    }

    /// <summary>
    /// Plug-ins d'essai, trouvés par LookForPlugins dans Vega.Tests.dll
    /// </summary>
    public class PluginEssai : Plugin
    {
        protected override string GetName() => "Essais";

        protected override int GetPriority() => 10;

        /// <summary>
        /// Both entries go under one "&amp;Essais" menu. The first needs the Designer right, which
        /// the fixture's profile holds; the second needs PlanAchatCreer, which it lacks. Only
        /// "&amp;Permise" is therefore expected in the menu.
        /// </summary>
        protected override PluginEntry[] GetEntries() => new PluginEntry[]
        {
            new VFormPluginEntry("", "&Essais|&Permise", "", typeof(FenetreEssai), new[] { CSTRights.Designer }),
            new VFormPluginEntry("", "&Essais|&Refusée", "", typeof(FenetreEssai), new[] { CSTRights.PlanAchatCreer })
        };

        /// <summary>
        /// Claims a message action only when its first argument is "essai";
        /// PluginManagerSkipsNonAssemblies… relies on this to get true for "essai" and false for
        /// any other word.
        /// </summary>
        public override bool MsgActionProcess(object msgWindow, string[] args, MsgActionEndCallback endCallback) => args[0] == "essai";
    }

    public class PluginSpecifique : Plugin
    {
        protected override string GetName() => "Spécifique";

        /// <summary>
        /// The fixture never sets this specifics value, and StartLoginRefused… asserts that
        /// "&amp;Spécifique" is missing from the menu bar.
        /// </summary>
        protected override string GetSpecificsNeed() => "Ralvemex";

        protected override PluginEntry[] GetEntries() => new PluginEntry[] { new VFormPluginEntry("", "&Spécifique", "", typeof(FenetreEssai), null) };
    }

    /// <summary>
    /// Le poste : un réplicateur, un utilisateur dont le profil porte des paramètres, la fenêtre principale sur son fil.
    /// </summary>
    public class ClientFixture : IDisposable
    {
        public readonly ReplicationDaemon Daemon;
        /// <summary>
        /// Eight random hex characters give each run its own login, so the fixture's utilisateur
        /// insert does not collide with rows left by earlier runs.
        /// </summary>
        public readonly string Login = "exe" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Unique log folder; tests wait until the log system's Directory equals it, which shows
        /// that the profile parameters have been applied.
        /// </summary>
        public readonly string Logs = Path.Combine(Path.GetTempPath(), "exe-logs-" + Guid.NewGuid().ToString("N"));
        public FenetrePrincipale Fenetre;
        public Connexion Connexion;

        public ClientFixture()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            // RETURNING hands back the new profile number, which is spliced into every insert that
            // follows.
            object profil = contexte.SQLReader("INSERT INTO profil (libelle) VALUES ('poste') RETURNING no_profil");
            // ParamsRepSQLLinks '3' is the value that ConnectUsesLinkParameters… expects both in
            // CurrentUser.Params and as the pool's MaxConcurrentConnect.
            TestDatabase.Exec((SqlConnectionsPool)contexte.Pool, $"INSERT INTO profil_droit VALUES ({profil}, 'Designer'); " +
                $"INSERT INTO utilisateur (login, motpasse, no_profil) VALUES ('{Login}', encode(sha256('secret'), 'hex'), {profil}); " +
                $"INSERT INTO params_profil VALUES ({profil}, 'ParamsRepSQLLinks', '3'), ({profil}, 'ParamsRepAutoReconnectAskPassword', '0'), " +
                $"({profil}, 'ParamsVegaLogsIntoDisk', '1'), ({profil}, 'ParamsVegaLogsDiskFilename', '{Logs}'), ({profil}, 'ParamsVegaLogsDebug', '1')");
            // Starts the client with the daemon and the main window as out values; the returned
            // Connexion is what the tests connect through.
            Connexion = TestDatabase.DemarrePoste(out Daemon, out Fenetre);
        }

        public void Dispose()
        {
            // Teardown order: close the window, then the replicator link, then reset the shared
            // log system to no callback, no debug and Info level, and stop the daemon last.
            TestDatabase.FermePoste(Fenetre);
            SGBDM.Replicateur.Close();
            ULog.AppLog.LogSystem.LogsCallback = null;
            ULog.AppLog.LogSystem.DebugMode = false;
            ULog.AppLog.LogSystem.Init(null, LogLevel.Info);
            Daemon.Stop();
        }
    }

    [Collection("SGBDM.Replicateur")]
    public class ExeDirectTests : IClassFixture<ClientFixture>
    {
        private readonly ClientFixture _F;

        public ExeDirectTests(ClientFixture fixture)
        {
            _F = fixture;
        }

        /// <summary>
        /// Control.Invoke runs f synchronously on the window's thread and returns its boxed result.
        /// Helpers that only perform an action return a dummy value (0) so they can go through this
        /// same path.
        /// </summary>
        private T Ui<T>(Func<T> f) => (T)_F.Fenetre.Invoke(f);

        /// <summary>
        /// Takes a snapshot of open forms on the UI thread and picks the first visible one with a
        /// matching type name whose text contains texte. The default empty texte matches any text,
        /// because Contains("") is true.
        /// </summary>
        private Form Fenetre(string type, string texte = "") => Attend(() => Ui(() => Application.OpenForms.Cast<Form>().ToArray()
            .FirstOrDefault(f => f.Visible && f.GetType().Name == type && Texte(f).Contains(texte))));

        /// <summary>
        /// Message-box forms keep their message in the private field msgbox_text. For any other
        /// form GetField returns null, so ?. yields null and the form's Text is used instead.
        /// </summary>
        private static string Texte(Form f) => (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) ?? f.Text;

        /// <summary>
        /// Setting DialogResult on a modally shown form closes it; this is how the test answers
        /// dialogs.
        /// </summary>
        private void Repond(Form f, DialogResult r) => Ui(() => f.DialogResult = r);

        private void Saisit(string motPasse)
        {
            PConnexion p = (PConnexion)Fenetre("PConnexion");
            // Sends the login upper-cased, so the successful retry in StartLoginRefused… shows
            // that the login is accepted regardless of case. The port is passed as text because
            // that is the dialog's field type.
            Ui(() => { p.Login = _F.Login.ToUpper(); p.MotPasse = motPasse; p.Adresse = "127.0.0.1"; p.Port = _F.Daemon.Port.ToString(); return p.DialogResult = DialogResult.OK; });
        }

        /// <summary>
        /// Connexion par Connect sur le fil de la fenêtre, jusqu'à EvConnection
        /// </summary>
        private void Connecte(Action connect)
        {
            // The handler is attached before Connect is posted, so the event cannot fire unseen.
            // The finally block removes it so that later connections do not set a stale event. The
            // wait gives up after 20 seconds.
            ManualResetEvent connected = new ManualResetEvent(false);
            EventHandler handler = (sender, e) => connected.Set();
            _F.Connexion.EvConnection += handler;
            try
            {
                _F.Fenetre.BeginInvoke(connect);
                Assert.True(connected.WaitOne(20000));
            }
            finally
            {
                _F.Connexion.EvConnection -= handler;
            }
        }

        /// <summary>
        /// Opens the replicator link directly, without the login dialog or the main window.
        /// </summary>
        private void Ouvre() => SGBDM.Replicateur.Open(new ProgressTraitment(), "127.0.0.1", _F.Login, "secret", new OpenConfig(), _F.Daemon.Port);

        /// <summary>
        /// Opens a fresh context for each count, so the result reflects what is committed rather
        /// than an open transaction of the context under test.
        /// </summary>
        private static long Count(string sql) => TestDatabase.Long(TestDatabase.Contexte(), sql);

        [Fact]
        public void StartLoginRefusedThenMenusFromRightsAndLicence()
        {
            // Connect shows modal dialogs, so it is posted with BeginInvoke; Invoke would block
            // the test thread that must answer them. The sequence is: wrong password, error box,
            // "connect?" answered Yes, then the right password.
            _F.Fenetre.BeginInvoke(new MethodInvoker(_F.Connexion.Connect));
            Saisit("faux");
            Repond(Fenetre("MessageBoxForm", "Utilisateur ou mot de passe incorrect"), DialogResult.OK);
            Repond(Fenetre("MessageBoxForm", "Voulez-vous vous connecter ?"), DialogResult.Yes);
            Saisit("secret");
            ToolStripMenuItem essais = Attend(() => Ui(() => _F.Fenetre.MainMenuStrip.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == "&Essais")));
            Assert.Equal(new[] { "&Permise" }, Ui(() => essais.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
            Assert.DoesNotContain("&Spécifique", Ui(() => _F.Fenetre.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
            Ui(() => { essais.DropDownItems[0].PerformClick(); return 0; });
            Form essai = Fenetre("FenetreEssai");
            Ui(() => { essai.Close(); return 0; });
            // Waits until no TraitmentWindow is left open: Attend gets null while one exists and
            // "" once none remains.
            Attend(() => Ui(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "TraitmentWindow") ? null : ""));
        }

        [Fact]
        public void ConnectUsesLinkParametersThenProfileParametersAreApplied()
        {
            Assert.Equal("localhost", Params.Set.Params["ParamsRepLinkHost"].DefaultValue);
            ParamsValues local = new ParamsValues(Params.Set);
            local.Values["ParamsRepLinkHost"] = "127.0.0.1";
            local.Values["ParamsRepLinkPort"] = _F.Daemon.Port.ToString();
            CurrentUser.Params = local;
            SGBDM.Replicateur.Close();
            Connecte(() => _F.Connexion.Connect(_F.Login, "secret", "", 0));
            // After the connection the profile's values replace the local ones: ParamsRepSQLLinks
            // reads 3 and sets the pool's limit.
            Assert.Equal(3, CurrentUser.Params.GetInt32("ParamsRepSQLLinks"));
            Assert.Equal(3, SGBDM.ListeConnexions.MaxConcurrentConnect);
            Assert.True(SGBDM.Replicateur.StorePassword);
        }

        [Fact]
        public void DebugLogsGoToDiskAndServiceLinesToTheServer()
        {
            Connecte(() => _F.Connexion.Connect(_F.Login, "secret", "127.0.0.1", _F.Daemon.Port));
            // Waits until the profile's disk-log folder is active before writing the marker line,
            // which must then be found in the folder's single file.
            Attend(() => ULog.AppLog.LogSystem.Directory == _F.Logs ? "" : null);
            string marque = Guid.NewGuid().ToString("N");
            ULog.AppLog.Debug("disque {0}", marque);
            Assert.Contains(marque, File.ReadAllText(Directory.GetFiles(_F.Logs).Single()));
            ULog journal = ULog.AppLog.CreateLogOperation("exe-" + marque);
            journal.Log(LogLevel.Service, "service");
            journal.Info("info");
            // First waits for any row of this journal, then checks that exactly one row carries
            // the message 'service'.
            Attend(() => Count($"SELECT count(*) FROM journaux WHERE journalid = 'exe-{marque}'") > 0 ? "" : null);
            Assert.Equal(1, Count($"SELECT count(*) FROM journaux WHERE journalid = 'exe-{marque}' AND message = 'service'"));
        }

        [Fact]
        public void OperationLogOfAContextGoesToTheServer()
        {
            Connecte(() => _F.Connexion.Connect(_F.Login, "secret", "127.0.0.1", _F.Daemon.Port));
            Attend(() => ULog.AppLog.LogSystem.Directory == _F.Logs ? "" : null);
            ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment());
            string nom = "PA-Temp-" + Guid.NewGuid().ToString("N");
            using (ctx.UseLog(nom, true))
                ctx.Logs.Info("ligne de l'opération");
            // The apostrophe is doubled to escape it inside the SQL literal.
            Attend(() => Count($"SELECT count(*) FROM journaux WHERE journalid = '{nom}' AND message = 'ligne de l''opération'") > 0 ? "" : null);
        }

        [Fact]
        public void LienOfATreatmentOpensItsJournalOnceConnected()
        {
            Connecte(() => _F.Connexion.Connect(_F.Login, "secret", "127.0.0.1", _F.Daemon.Port));
            Attend(() => ULog.AppLog.LogSystem.Directory == _F.Logs ? "" : null);
            ULog traitement = ULog.AppLog.CreateLogOperation("traitement-" + Guid.NewGuid().ToString("N"));
            traitement.Log(LogLevel.Service, "ligne du traitement");
            Attend(() => Count($"SELECT count(*) FROM journaux WHERE journalid = '{traitement.Name}'") > 0 ? "" : null);
            // The link of the journal, split on spaces, becomes the window's pending message
            // action. A second Connect then handles it and opens a WebViewer whose page shows the
            // journal's line.
            _F.Fenetre.MsgAction = TemplateObjet.API.SUlogInfo.GetLien(traitement).Split(' ');
            Connecte(() => _F.Connexion.Connect(_F.Login, "secret", "127.0.0.1", _F.Daemon.Port));
            VReport.WebViewer viewer = (VReport.WebViewer)Fenetre("WebViewer");
            Assert.Contains("ligne du traitement", Ui(() => viewer.Page.Text));
            Ui(() => { viewer.Close(); return 0; });
        }

        [Fact]
        public void ContexteFrontEndReadsThroughThePoolAndWritesThroughTheServer()
        {
            Ouvre();
            ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment());
            Assert.Equal(1L, ctx.SQLReader($"SELECT count(*) FROM utilisateur WHERE login = '{_F.Login}'"));
            string libelle = Guid.NewGuid().ToString();
            // Reads go through the pool and the insert goes through the replicator; NoReturns
            // gives the generated no_theme for the read back.
            NoReturns no = ctx.SendToReplicateur(new Instructions { new InstructionInsert("theme", new Field("libelle", libelle)) });
            Assert.Equal(libelle, ctx.SQLReader($"SELECT libelle FROM theme WHERE no_theme = {no.ReturnNoReturn("theme").Value}"));

            // Transactions nest: after two Transaction calls, the first Commit leaves the row
            // invisible to a separate context, and only the second makes it visible. RollBack then
            // discards the "-2" insert.
            ctx.Transaction();
            ctx.Transaction();
            ctx.SendToReplicateur(new RepJob { Instructions = { new InstructionInsert("theme", new Field("libelle", libelle + "-1")) } });
            ctx.Commit();
            Assert.Equal(0, Count($"SELECT count(*) FROM theme WHERE libelle = '{libelle}-1'"));
            ctx.Commit();
            Assert.Equal(1, Count($"SELECT count(*) FROM theme WHERE libelle = '{libelle}-1'"));
            ctx.Transaction();
            ctx.SendToReplicateur(new Instructions { new InstructionInsert("theme", new Field("libelle", libelle + "-2")) });
            ctx.RollBack();
            Assert.Equal(0, Count($"SELECT count(*) FROM theme WHERE libelle = '{libelle}-2'"));

            string nom = ctx.SendFilesToReplicateur(new MemoryStream(Encoding.UTF8.GetBytes("contenu")), libelle + ".txt");
            // The upload lands in the daemon's TmpPath under "uploads", with the name that
            // SendFilesToReplicateur returns.
            Assert.Equal("contenu", File.ReadAllText(Path.Combine(_F.Daemon.Config.TmpPath, "uploads", nom)));

            int used = SGBDM.ListeConnexions.NbUsedConnections;
            // A locked business context holds one more pool connection after its first query and
            // gives it back on UnLock.
            ContexteMetier locked = ctx.LockContexteMetier();
            locked.SQLReader("SELECT 1");
            Assert.Equal(used + 1, SGBDM.ListeConnexions.NbUsedConnections);
            locked.UnLock();
            Assert.Equal(used, SGBDM.ListeConnexions.NbUsedConnections);
        }

        [Fact]
        public void PoolRefusesConnectionsWhileTheLinkIsDown()
        {
            Ouvre();
            // One connection is taken and released so the pool has been used. Once the link is
            // closed, a new request must throw a CancelException marked SystemAbort.
            SGBDM.ListeConnexions.Delock(SGBDM.ListeConnexions.GetConnection(new ProgressTraitment()));
            SGBDM.Replicateur.Close();
            Assert.True(Assert.Throws<CancelException>(() => SGBDM.ListeConnexions.GetConnection(new ProgressTraitment())).SystemAbort);
        }

        [Fact]
        public void PluginManagerSkipsNonAssembliesLoadsOnceByPriorityAndDispatchesMessages()
        {
            string dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "exe-plugins-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dossier, "natif.dll"), "pas un assemblage");
            PluginManager manager = new PluginManager();
            // A folder whose only "dll" is plain text must be scanned without failing.
            // BaseDirectory is then scanned twice, and "Essais" must still appear only once.
            manager.LookForPlugins(dossier, "*.dll", false, null, false, new string[0]);
            manager.LookForPlugins(AppDomain.CurrentDomain.BaseDirectory, "*.dll", false, null, false, new string[0]);
            manager.LookForPlugins(AppDomain.CurrentDomain.BaseDirectory, "*.dll", false, null, false, new string[0]);
            Assert.Single(manager.Plugins, p => p.Name == "Essais");
            // "Essais", with priority 10, is expected ahead of the plugin named "Utilitaires" in
            // the manager's list.
            Assert.Equal("Essais", manager.Plugins.First(p => p.Name == "Essais" || p.Name == "Utilitaires").Name);
            Assert.True(manager.MsgActionProcess(null, new[] { "essai" }, null));
            Assert.False(manager.MsgActionProcess(null, new[] { "inconnu" }, null));
        }
    }
}
