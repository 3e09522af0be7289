using System;
using System.IO;
using NetworkLayer.Utilitaires;
using RepGestionSQL;
using TemplateObjet;

namespace Vega.Tests
{
    /// <summary>
    /// La base de test : VEGA_TEST_DB (par défaut pgsql://vega:vega@127.0.0.1:5432/vega), schéma chargé une fois
    /// </summary>
    public static class TestDatabase
    {
        public static VNWURL Url => new VNWURL(Environment.GetEnvironmentVariable("VEGA_TEST_DB") ?? "pgsql://vega:vega@127.0.0.1:5432/vega");

        private static bool _Loaded;

        public static string RepoFile(string relative)
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string file = Path.Combine(dir.FullName, relative);
                if (File.Exists(file))
                    return file;
            }
            throw new FileNotFoundException(relative);
        }

        public static SqlConnectionsPool NewPool()
        {
            SqlConnectionsPool pool = new SqlConnectionsPool { DbURL = Url, MaxConcurrentConnect = 0 };
            lock (typeof(TestDatabase))
            {
                if (!_Loaded)
                {
                    new SQLDirectReader(pool, TypeQuery.NonQuery, File.ReadAllText(RepoFile("Vega/Schema/vega.sql"))).Execute(new ProgressTraitment());
                    _Loaded = true;
                }
            }
            return pool;
        }

        private static SqlConnectionsPool _Shared;

        /// <summary>
        /// Un contexte du réplicateur sur la réserve commune des tests
        /// </summary>
        public static RepGestionBase.ContexteReplicateur Contexte()
        {
            lock (typeof(TestDatabase))
                _Shared = _Shared ?? NewPool();
            return new RepGestionBase.ContexteReplicateur(new ProgressTraitment(), _Shared, new IOLicence.IOLicence { LicenceID = "L-TEST" }, 7);
        }

        public static long Long(RepGestionBase.ContexteMetier contexte, string sql)
        {
            return Convert.ToInt64(contexte.SQLReader(sql));
        }

        /// <summary>
        /// Un réplicateur sur la base de test et la fenêtre principale d'un poste, sur son propre fil, montrée
        /// </summary>
        public static ExeDirect.Connexion DemarrePoste(out RepGestionBase.ReplicationDaemon Daemon, out ExeDirect.FenetrePrincipale Fenetre)
        {
            Daemon = new RepGestionBase.ReplicationDaemon(new RepGestionBase.ReplicationDaemon.DaemonConfig { DbUrl = Url.ToString(), Port = 0, WebPort = 0 });
            Daemon.Start();
            LienSGBDM.SGBDM.ListeConnexions.DbURL = Url;
            System.Threading.ManualResetEvent shown = new System.Threading.ManualResetEvent(false);
            ExeDirect.FenetrePrincipale fenetre = null;
            ExeDirect.Connexion connexion = null;
            System.Threading.Thread ui = new System.Threading.Thread(() =>
            {
                NouveauPoste();
                fenetre = new ExeDirect.FenetrePrincipale();
                connexion = fenetre.Connexion = new ExeDirect.Connexion(fenetre);
                fenetre.Shown += delegate { shown.Set(); };
                System.Windows.Forms.Application.Run(fenetre);
            }) { IsBackground = true };
            ui.SetApartmentState(System.Threading.ApartmentState.STA);
            ui.Start();
            Xunit.Assert.True(shown.WaitOne(30000));
            Fenetre = fenetre;
            return connexion;
        }

        /// <summary>
        /// Ferme la fenêtre du poste, ce qui finit son fil : sous Mono, un seul fil de fenêtres vit à la fois
        /// </summary>
        public static void FermePoste(ExeDirect.FenetrePrincipale Fenetre)
        {
            Fenetre.Invoke((Action)Fenetre.Close);
            NouveauPoste();
        }

        /// <summary>
        /// Un poste de test par classe : les Connexion des postes précédents cessent de suivre les connexions du lien
        /// </summary>
        public static void NouveauPoste()
        {
            typeof(RepClient.RepStream).GetField("AfterLogin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(LienSGBDM.SGBDM.Replicateur, null);
        }

        /// <summary>
        /// Attend (30 s au plus) que f rende autre chose que null
        /// </summary>
        public static T Attend<T>(Func<T> f) where T : class
        {
            for (int i = 0; i < 300; i++, System.Threading.Thread.Sleep(100))
            {
                T found = f();
                if (found != null)
                    return found;
            }
            throw new TimeoutException();
        }

        public static void Exec(SqlConnectionsPool pool, string sql)
        {
            new SQLDirectReader(pool, TypeQuery.NonQuery, sql).Execute(new ProgressTraitment());
        }
    }
}
