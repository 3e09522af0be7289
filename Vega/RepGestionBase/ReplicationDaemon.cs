using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IOLicence;
using logger;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using RepClient;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// État d'une opération dans la file du réplicateur (operations.flag)
    /// </summary>
    [Flags]
    public enum OperationFlag
    {
        OpeEnAttente = 1,
        OpeDifferee = 2,
        OpeInError = 4
    }

    /// <summary>
    /// Le réplicateur : il écoute les postes, les authentifie et exécute leurs écritures sur la base
    /// </summary>
    public class ReplicationDaemon
    {
        public class DaemonConfig : SerializableXml<DaemonConfig>
        {
            public string DbUrl = Environment.GetEnvironmentVariable("VEGA_DB") ?? "pgsql://vega:vega@127.0.0.1:5432/vega";
            public string ListenAddress = "127.0.0.1";
            public int Port = RepStream.DefaultPort;
            public int NUR = 1;
            public string TmpPath = Path.Combine(Path.GetTempPath(), "Replicateur") + Path.DirectorySeparatorChar;
            public string Proxy = "";
            public string LicenceFile = "licence.xml";
            public string SmtpHost = "127.0.0.1";
            public string MailFrom = "replicateur@localhost";
            public int CronSeconds = 60;
            public int WebPort = 3080;
        }

        private TcpListener _Listener;
        private Thread _AcceptThread;
        private Timer _Purge;

        public DaemonConfig Config { get; }
        public SqlConnectionsPool Pool { get; } = new SqlConnectionsPool { MaxConcurrentConnect = 0 };
        public IOLicence.IOLicence Licence { get; private set; }
        public ULog Logs { get; } = ULog.AppLog.CreateLogOperation("Réplicateur");
        public int Port => ((IPEndPoint)_Listener.LocalEndpoint).Port;
        public CronScheduler Cron { get; }
        public InterfaceWeb Web { get; private set; }

        public ReplicationDaemon(DaemonConfig Config)
        {
            this.Config = Config;
            Cron = new CronScheduler(this);
        }

        public void Start()
        {
            Directory.CreateDirectory(Config.TmpPath);
            Pool.DbURL = new VNWURL(Config.DbUrl);
            string licence = Path.IsPathRooted(Config.LicenceFile) ? Config.LicenceFile : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Config.LicenceFile);
            Licence = IOLicence.IOLicence.Load(licence);
            PlugIns.PluginManager.DefaultManager.LookForPlugins(AppDomain.CurrentDomain.BaseDirectory, "*.dll", false, null, false, new string[0]);
            Cron.Start();
            // La suppression des données inutiles (quarantaine) : au démarrage puis toutes les 24 h
            _Purge = new Timer(state => { using (ContexteReplicateur contexte = NewContexte()) norteRo.Utilitaire.MetierSuppressionBASE.Delete(contexte); }, null, TimeSpan.Zero, TimeSpan.FromHours(24));
            Web = new InterfaceWeb(this)
            {
                Configuration = new EmbeddedHttpServer.HttpConfig
                {
                    BindAddresses = new[] { new EmbeddedHttpServer.ListenAddressDirective(IPAddress.Parse(Config.ListenAddress), Config.WebPort, false) },
                    TmpPath = Config.TmpPath
                }
            };
            Web.Start(false);
            _Listener = new TcpListener(IPAddress.Parse(Config.ListenAddress), Config.Port);
            _Listener.Start();
            Logs.Info("Réplicateur à l'écoute sur {0}:{1}", Config.ListenAddress, Port);
            _AcceptThread = new Thread(Accept) { IsBackground = true, Name = "Réplicateur" };
            _AcceptThread.Start();
        }

        public void Stop()
        {
            _Listener?.Stop();
            Cron.Stop();
            _Purge?.Dispose();
            Web?.Stop(false);
            Pool.CloseConnections(new ProgressTraitment(Logs));
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => new RepSession(this, client).Run()) { IsBackground = true, Name = "Session " + client.Client.RemoteEndPoint }.Start();
            }
        }

        /// <summary>
        /// Un nouveau contexte métier du réplicateur
        /// </summary>
        public ContexteReplicateur NewContexte(ULog Logs = null)
        {
            return new ContexteReplicateur(this, new ProgressTraitment(Logs ?? this.Logs));
        }
    }

    /// <summary>
    /// La session d'un poste connecté
    /// </summary>
    internal class RepSession
    {
        private readonly ReplicationDaemon _Daemon;
        private readonly TcpClient _Client;
        private ContexteReplicateur _Contexte;
        private string _User;

        public RepSession(ReplicationDaemon Daemon, TcpClient Client)
        {
            _Daemon = Daemon;
            _Client = Client;
        }

        public void Run()
        {
            using (_Client)
            {
                BinaryReader reader = new BinaryReader(_Client.GetStream(), Encoding.UTF8);
                BinaryWriter writer = new BinaryWriter(_Client.GetStream(), Encoding.UTF8);
                try
                {
                    while (true)
                    {
                        VNWPacket packet = VNWPacket.Read(reader);
                        RepMessage answer;
                        try
                        {
                            answer = Answer(packet);
                        }
                        catch (Exception ex)
                        {
                            _Daemon.Logs.Warning(ex, "Commande {0} de {1} en échec", packet.Command, _User);
                            answer = new RepMessage(500, Message(ex));
                        }
                        answer.ToPacket().Write(writer);
                        if (packet.Command == "QUIT")
                            return;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is EndOfStreamException)
                {
                }
                finally
                {
                    _Contexte?.RollBack();
                }
            }
        }

        private static string Message(Exception ex)
        {
            List<string> messages = new List<string>();
            for (; ex != null; ex = ex.InnerException)
                messages.Add(ex.Message);
            return string.Join("\n", messages);
        }

        private RepMessage Answer(VNWPacket Packet)
        {
            if (Packet.Command == "QUIT")
                return new RepMessage(RepMessage.NORMAL_RETURN, "");
            if (Packet.Command == "LOGIN")
                return Login(Packet.Argument, Packet.Datas);
            if (_Contexte == null)
                return new RepMessage(530, LoadResources.LoadPack.Translate("Authentification requise"));
            switch (Packet.Command)
            {
                case "INSTRUCTIONS":
                    return Execute(Packet.Argument, Packet.Datas);
                case "TRANSACTION":
                    return new RepMessage(RepMessage.NORMAL_RETURN, _Contexte.Transaction().TransactionName);
                case "COMMIT":
                    return new RepMessage(RepMessage.NORMAL_RETURN, (_Contexte.Commit() ?? new NoReturns()).ToXml());
                case "ROLLBACK":
                    _Contexte.RollBack();
                    return new RepMessage(RepMessage.NORMAL_RETURN, "");
                case "UPLOAD":
                    string name = Path.GetFileName(Packet.Argument);
                    Directory.CreateDirectory(Path.Combine(_Daemon.Config.TmpPath, "uploads"));
                    File.WriteAllBytes(Path.Combine(_Daemon.Config.TmpPath, "uploads", name), Convert.FromBase64String(Packet.Datas));
                    return new RepMessage(RepMessage.NORMAL_RETURN, name);
                case "LOGS":
                    StoreLogs(Packet.Datas);
                    return new RepMessage(RepMessage.NORMAL_RETURN, "");
                default:
                    return new RepMessage(502, LoadResources.LoadPack.StringFormat("Commande inconnue : {0}", Packet.Command));
            }
        }

        /// <summary>
        /// L'utilisateur et son mot de passe (empreinte SHA-256) sont vérifiés dans la base
        /// </summary>
        private RepMessage Login(string User, string Password)
        {
            ContexteReplicateur contexte = _Daemon.NewContexte();
            RepLoginAnswer login = null;
            contexte.SQLReader(string.Format("SELECT u.login, u.no_profil, u.no_magasin, COALESCE(p.token_type, {2}) FROM utilisateur AS u LEFT JOIN profil AS p USING (no_profil) " +
                "WHERE u.login = '{0}' AND u.motpasse = encode(sha256(convert_to('{1}', 'UTF8')), 'hex') AND u.quarantaine = 0", StringSQL.AddSlash(User.ToLower()), StringSQL.AddSlash(Password), (int)TokenKind.Gestion), row =>
            {
                login = new RepLoginAnswer
                {
                    User = new RepConnectedUser { Name = row.DataReader.GetString(0), No_Profil = row.DataReader.GetString(1), ProfilToken = (TokenKind)row.DataReader.GetInt32(3) },
                    Service = new RepService { NoMagasin = row.DataReader.GetString(2), NoReplicateur = _Daemon.Config.NUR.ToString(), IsMasterRep = true, NUR = _Daemon.Config.NUR, WebPort = _Daemon.Web.CurrentlyListenOn.Select(l => l.Port).FirstOrDefault() },
                    Token = new RepToken { NoMagasin = row.DataReader.GetString(2) },
                    Licence = _Daemon.Licence
                };
            });
            if (login == null)
                return new RepMessage(530, LoadResources.LoadPack.Translate("Utilisateur ou mot de passe incorrect"));
            contexte.SQLReader(string.Format("SELECT droit FROM profil_droit WHERE no_profil = '{0}'", StringSQL.AddSlash(login.User.No_Profil)), row =>
            {
                if (Enum.TryParse(row.DataReader.GetString(0), out CSTRights right))
                    login.Rights.Add(right);
            });
            _User = login.User.Name;
            _Contexte = _Daemon.NewContexte(_Daemon.Logs.CreateLogOperation(_User));
            _Daemon.Logs.Info("Connexion de {0}", _User);
            return new RepMessage(RepMessage.NORMAL_RETURN, login.ToXml());
        }

        /// <summary>
        /// Exécute les instructions, dans la transaction nommée si elle est ouverte ; l'opération reste dans la file
        /// (table operations) tant qu'elle n'a pas abouti, marquée en erreur si elle échoue
        /// </summary>
        private RepMessage Execute(string Transaction, string Xml)
        {
            Instructions instructions = Instructions.LoadFromXML(Xml);
            long no = Convert.ToInt64(SQLDirectReader.Scalar(_Contexte.ProgressTraitment, _Daemon.Pool, string.Format("INSERT INTO operations (flag, utilisateur, xml_def) VALUES ({0}, '{1}', '{2}') RETURNING no_operations",
                (int)OperationFlag.OpeEnAttente, StringSQL.AddSlash(_User), StringSQL.AddSlash(Xml))));
            try
            {
                NoReturns result = _Contexte.SendToReplicateur(instructions);
                Exec("DELETE FROM operations WHERE no_operations = " + no);
                return new RepMessage(RepMessage.NORMAL_RETURN, result.ToXml());
            }
            catch (Exception ex)
            {
                Exec(string.Format("UPDATE operations SET flag = flag | {0}, erreur = '{1}' WHERE no_operations = {2}", (int)OperationFlag.OpeInError, StringSQL.AddSlash(Message(ex)), no));
                throw;
            }
        }

        private void Exec(string Sql)
        {
            new SQLDirectReader(_Daemon.Pool, TypeQuery.NonQuery, Sql).Execute(_Contexte.ProgressTraitment);
        }

        /// <summary>
        /// Range les lignes de journal du poste avec leur journal
        /// </summary>
        private void StoreLogs(string Lines)
        {
            foreach (string line in Lines.Split('\n').Where(l => l != ""))
            {
                string[] f = line.Split('\t');
                Exec(string.Format("INSERT INTO journaux (journalid, processid, nurid, niveau, date, message) VALUES ('{0}', '{1}', {2}, {3}, '{4}', '{5}')",
                    StringSQL.AddSlash(f[0]), StringSQL.AddSlash(f[1]), f[2] == "" ? -1 : int.Parse(f[2]), int.Parse(f[3]), StringSQL.FormatSQLDateTime(DateTime.Parse(f[4], null, System.Globalization.DateTimeStyles.RoundtripKind)),
                    StringSQL.AddSlash(Encoding.UTF8.GetString(Convert.FromBase64String(f[5])))));
            }
        }
    }
}
