using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IOLicence;
using logger;
using NetworkLayer;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepClient
{
    public class OpenConfig
    {
        public bool force_register;
        public bool ignore_certificate;
        public int no_caisse;
    }

    /// <summary>
    /// La caisse doit être liée (ou l'a été refusée)
    /// </summary>
    public class RepCaisseBindException : Exception
    {
        public RepCaisseBindException() : base("Liaison de la caisse requise")
        {
        }
    }

    /// <summary>
    /// Une réponse du réplicateur : son code (250 : retour normal) et son texte
    /// </summary>
    public class RepMessage
    {
        /// <summary>
        /// Open, UploadFile and EnqueueWork treat this code as success; RepAnswerCodes,
        /// AnswerCodes, RepCodeAnswer and RepErrors all alias it.
        /// </summary>
        public const int NORMAL_RETURN = 250;

        public int AnswerCode { get; set; }
        public string StrErr { get; set; } = "";
        /// <summary>
        /// The empty default lets ToPacket join the lines of a message built with the parameterless
        /// constructor, giving "".
        /// </summary>
        public string[] StringDatas { get; set; } = new string[0];

        public RepMessage()
        {
        }

        /// <summary>
        /// Calling with no data lines gives an empty array through params, and a null StrErr is
        /// stored as "".
        /// </summary>
        public RepMessage(int AnswerCode, string StrErr, params string[] StringDatas)
        {
            this.AnswerCode = AnswerCode;
            this.StrErr = StrErr ?? "";
            this.StringDatas = StringDatas;
        }

        /// <summary>
        /// Example: code 250, text "ok" and lines {"a","b"} become Command "250", Argument "ok",
        /// Datas "a\nb".
        /// </summary>
        public VNWPacket ToPacket()
        {
            return new VNWPacket { Command = AnswerCode.ToString(), Argument = StrErr, Datas = string.Join("\n", StringDatas) };
        }

        /// <summary>
        /// This reverses ToPacket: Datas "" gives no lines rather than one empty line, and a
        /// non-numeric Command makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public static RepMessage FromPacket(VNWPacket Packet)
        {
            return new RepMessage(Convert.ToInt32(Packet.Command), Packet.Argument, Packet.Datas == "" ? new string[0] : Packet.Datas.Split('\n'));
        }
    }
}

namespace RepClient.RepMessaging
{
    public class RepConnectedUser
    {
        public string Name { get; set; } = "";
        public string No_Profil { get; set; } = "";
        public TokenKind ProfilToken { get; set; } = TokenKind.Gestion;
        public string macHash { get; set; } = "";
    }

    public class RepService
    {
        public string NoMagasin { get; set; } = "";
        public bool IsolatedMode { get; set; }
        public bool TestingMode { get; set; }
        public string NoReplicateur { get; set; } = "";
        public bool IsMasterRep { get; set; }
        public int NUR { get; set; }
        public bool ModeEcoleCaisse { get; set; }

        /// <summary>
        /// Le port de l'interface web du réplicateur
        /// </summary>
        public int WebPort { get; set; }
    }

    public class RepToken
    {
        public string NoMagasin { get; set; } = "";
        public string CodeCaisse { get; set; } = "";
    }

    /// <summary>
    /// Ce que le réplicateur rend à l'utilisateur connecté
    /// </summary>
    public class RepLoginAnswer : SerializableXml<RepLoginAnswer>
    {
        /// <summary>
        /// Open copies each of these into the stream's Current properties, and builds a Rights
        /// object from the Rights list.
        /// </summary>
        public RepConnectedUser User { get; set; } = new RepConnectedUser();
        public RepService Service { get; set; } = new RepService();
        public RepToken Token { get; set; } = new RepToken();
        public List<CSTRights> Rights { get; set; } = new List<CSTRights>();
        public IOLicence.IOLicence Licence { get; set; } = new IOLicence.IOLicence();
    }
}

namespace RepClient
{
    /// <summary>
    /// Le lien du poste au réplicateur : connexion, envois, fichiers et journaux
    /// </summary>
    public class RepStream : VNWClient
    {
        /// <summary>
        /// Open uses this when Port is zero or negative, for both the socket and the WebAPI
        /// address.
        /// </summary>
        public const int DefaultPort = 3000;

        /// <summary>
        /// AfterLogin is raised only after a successful LOGIN, never for an anonymous link.
        /// </summary>
        public delegate void AfterLoginEventHandler(ProgressTraitment Traitment, RepStream Replicateur, RepConnectedUser Infos);

        public event AfterLoginEventHandler AfterLogin;

        /// <summary>
        /// The callers of QueueLogs and the pipeline thread share this queue, and every access
        /// locks on the queue itself.
        /// </summary>
        private readonly Queue<string> _Logs = new Queue<string>();
        /// <summary>
        /// A non-null value means the pipeline is started; Close resets it so the next link can
        /// start its own.
        /// </summary>
        private Thread _LogsPipeline;

        /// <summary>
        /// These keep their defaults until a login succeeds; an anonymous Open leaves them
        /// unchanged.
        /// </summary>
        public RepConnectedUser CurrentUser { get; private set; } = new RepConnectedUser();
        public RepService CurrentService { get; private set; } = new RepService();
        public RepToken CurrentToken { get; private set; } = new RepToken();
        public Rights CurrentRights { get; private set; } = new Rights();
        public IOLicence.IOLicence CurrentLicence { get; private set; } = new IOLicence.IOLicence();
        public object ServiceCertificate => null;
        public bool DisableZipping { get; set; }
        public bool StorePassword { get; set; }

        /// <summary>
        /// Se connecte au réplicateur et s'authentifie (sans utilisateur : lien anonyme), puis lève AfterLogin
        /// </summary>
        public void Open(ProgressTraitment Traitment, string Host, string User, string Password, OpenConfig Config, int Port)
        {
            // Checking first lets a cancelled process stop before any network work.
            Traitment?.CancelCheck();
            try
            {
                Connect(string.IsNullOrEmpty(Host) ? "127.0.0.1" : Host, Port > 0 ? Port : DefaultPort);
            }
            catch (Exception ex)
            {
                // A connection failure is wrapped with the target host:port text.
                throw new UEG_Exception(ex, 16777251, Host + ":" + Port);
            }
            WebAPI = new UriBuilder("http", string.IsNullOrEmpty(Host) ? "127.0.0.1" : Host, Port > 0 ? Port : DefaultPort).Uri;
            // With no user there is no LOGIN, no authenticated flag and no AfterLogin.
            if (string.IsNullOrEmpty(User))
                return;
            // A null password is sent as "".
            RepMessage answer = Send(Traitment, new VNWPacket { Command = "LOGIN", Argument = User, Datas = Password ?? "" });
            if (answer.AnswerCode != RepMessage.NORMAL_RETURN)
            {
                // Disconnecting before throwing means a refused login does not leave a connected
                // but unauthenticated link behind.
                Disconnect();
                throw new UEG_Exception(33554580, answer.StrErr);
            }
            // On success StrErr carries the XML of RepLoginAnswer, not an error text.
            RepLoginAnswer login = RepLoginAnswer.LoadFromXML(answer.StrErr);
            CurrentUser = login.User;
            CurrentService = login.Service;
            CurrentToken = login.Token;
            CurrentRights = new Rights(login.Rights.ToArray());
            CurrentLicence = login.Licence;
            WebAPI = new UriBuilder("http", WebAPI.Host, CurrentService.WebPort).Uri;
            // The flag is OR-ed in so the connected flag stays set.
            LinkState |= VNWClientLinkState.NLLE_Authentifie;
            // Handlers see the Current properties and link state already updated.
            AfterLogin?.Invoke(Traitment, this, CurrentUser);
        }

        /// <summary>
        /// Every request goes through here; Traitment may be null, as FlushLogs and Close pass, and
        /// then no cancellation check is made.
        /// </summary>
        public RepMessage Send(ProgressTraitment Traitment, VNWPacket Packet)
        {
            Traitment?.CancelCheck();
            return RepMessage.FromPacket(Exchange(Packet));
        }

        /// <summary>
        /// Dépose un fichier chez le réplicateur ; rend son nom là-bas
        /// </summary>
        public string UploadFile(ProgressTraitment Traitment, string LocalFile, string RemoteName, bool Overwrite, int Retries)
        {
            // The whole local file is read into memory and sent base64-encoded in Datas, with the
            // remote name in Argument.
            RepMessage answer = Send(Traitment, new VNWPacket { Command = "UPLOAD", Argument = RemoteName, Datas = Convert.ToBase64String(File.ReadAllBytes(LocalFile)) });
            if (answer.AnswerCode != RepMessage.NORMAL_RETURN)
                throw new RepGestionBase.RepException(answer);
            // On success StrErr holds the name under which the replicator stored the file.
            return answer.StrErr;
        }

        public void QueueLogs(string Line)
        {
            lock (_Logs)
                _Logs.Enqueue(Line);
        }

        /// <summary>
        /// Envoie les lignes de journal en attente, chaque seconde, tant que le lien est ouvert
        /// </summary>
        public void StartLogsPipeline()
        {
            // A second call does nothing while a pipeline is recorded.
            if (_LogsPipeline != null)
                return;
            // As a background thread it does not keep the process alive on exit.
            _LogsPipeline = new Thread(() =>
            {
                // The loop ends by itself once the connected flag is cleared, for example after
                // Close disconnects.
                while (LinkState.HasFlag(VNWClientLinkState.NLLE_Connecte))
                {
                    FlushLogs();
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true, Name = "Journaux vers le réplicateur" };
            _LogsPipeline.Start();
        }

        public void FlushLogs()
        {
            string[] lines;
            // Taking a snapshot and clearing the queue under the lock keeps QueueLogs from waiting
            // on the network send.
            lock (_Logs)
            {
                lines = _Logs.ToArray();
                _Logs.Clear();
            }
            // Queued "a" and "b" are sent as one LOGS packet with Datas "a\nb"; nothing is sent
            // when the snapshot is empty or the link is not connected.
            if (lines.Length > 0 && LinkState.HasFlag(VNWClientLinkState.NLLE_Connecte))
                Send(null, new VNWPacket { Command = "LOGS", Datas = string.Join("\n", lines) });
        }

        public void Close()
        {
            // The final flush and QUIT happen only on a connected link; their failures are only
            // logged, so Disconnect still runs.
            if (LinkState.HasFlag(VNWClientLinkState.NLLE_Connecte))
            {
                try
                {
                    // Flushing before QUIT lets the queued lines reach the replicator while it is
                    // still listening.
                    FlushLogs();
                    Send(null, VNWPacket.BuildQuery("QUIT", ""));
                }
                catch (Exception ex)
                {
                    ULog.AppLog.Warning(ex, "Fermeture du lien au réplicateur");
                }
            }
            // Disconnect clears the connected flag, which ends the pipeline loop; nulling the
            // field lets StartLogsPipeline start a new thread later.
            Disconnect();
            _LogsPipeline = null;
        }

        /// <summary>
        /// L'adresse du réplicateur connecté, base des pages de son interface web
        /// </summary>
        public Uri WebAPI { get; private set; }

        public Api.ApiClientsManager APIs { get; } = new Api.ApiClientsManager();

        /// <summary>
        /// Les états du lien que testent les parties
        /// </summary>
        public static class RepLinkStates
        {
            /// <summary>
            /// Open sets this flag only after a successful login.
            /// </summary>
            public const VNWClientLinkState ConnectedSingle = VNWClientLinkState.NLLE_Authentifie;
        }

        /// <summary>
        /// Confie au réplicateur un travail à faire à la date donnée
        /// </summary>
        public void EnqueueWork(ProgressTraitment Traitment, RepQueuedWork Work, DateTime ExecutionDate)
        {
            // The date travels in the ISO 8601 round-trip format ("o") in Argument, and the work
            // travels as XML in Datas.
            RepMessage answer = Send(Traitment, new VNWPacket { Command = "ENQUEUE", Argument = ExecutionDate.ToString("o"), Datas = Work.ToXml() });
            if (answer.AnswerCode != RepMessage.NORMAL_RETURN)
                throw new RepGestionBase.RepException(answer);
        }
    }
}

namespace RepGestionBase
{
    /// <summary>
    /// Le réplicateur a répondu autre chose qu'un retour normal
    /// </summary>
    public class RepException : Exception
    {
        public RepClient.RepMessage RepMessage { get; }

        /// <summary>
        /// Example: code 500 with text "x" gives the message "Réplicateur (500) : x".
        /// </summary>
        public RepException(RepClient.RepMessage Message) : base(string.Format("Réplicateur ({0}) : {1}", Message.AnswerCode, Message.StrErr))
        {
            RepMessage = Message;
        }
    }
}
