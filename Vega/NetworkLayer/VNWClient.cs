/*
 * This is a TCP link that sends a query packet and reads back its answer. Each packet is three
 * strings written in turn by BinaryWriter. Connect must run before Exchange. Exchange writes under
 * _LinkSync, then reads packets until one is not a NOTICE. Any notice it reads first goes to the
 * handler registered for that notice's Argument. An IOException disconnects the link and is
 * rethrown as a UEG_Exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using NetworkLayer.Comm;

namespace NetworkLayer
{
    /// <summary>
    /// The values are 0, 1 and 2, so Connecte and Authentifie can be combined.
    /// </summary>
    [Flags]
    public enum VNWClientLinkState
    {
        NLLE_Deconnecte = 0,
        NLLE_Connecte = 1,
        NLLE_Authentifie = 2
    }

    /// <summary>
    /// Exchange ignores the handler's return value.
    /// </summary>
    public delegate bool VNWNoticeHandler(VNWClient Source, string Notice, string NoticeMsg);

    /// <summary>
    /// Un lien TCP qui échange des paquets : une question, une réponse
    /// </summary>
    public class VNWClient
    {
        private TcpClient _Client;
        private BinaryReader _Reader;
        private BinaryWriter _Writer;
        /// <summary>
        /// This is protected so that derived classes can take the same lock around their own steps.
        /// </summary>
        protected readonly object _LinkSync = new object();
        /// <summary>
        /// Handlers are keyed by the notice's Argument, one handler per key.
        /// </summary>
        private readonly Dictionary<string, VNWNoticeHandler> _Notices = new Dictionary<string, VNWNoticeHandler>();

        public VNWClientLinkState LinkState { get; protected set; }

        protected void Connect(string Host, int Port)
        {
            _Client = new TcpClient(Host, Port);
            Stream stream = _Client.GetStream();
            _Reader = new BinaryReader(stream, Encoding.UTF8);
            _Writer = new BinaryWriter(stream, Encoding.UTF8);
            LinkState = VNWClientLinkState.NLLE_Connecte;
        }

        /// <summary>
        /// Envoie le paquet et lit la réponse (les avis reçus avant elle vont à leurs intercepteurs)
        /// </summary>
        protected VNWPacket Exchange(VNWPacket Packet)
        {
            // Holding the lock for the whole write-then-read keeps two callers from interleaving
            // packets and reading each other's answers.
            lock (_LinkSync)
            {
                // This is reached before Connect or after Disconnect.
                if (_Writer == null)
                    throw new logger.UEG_Exception(33554590);
                try
                {
                    Packet.Write(_Writer);
                    while (true)
                    {
                        VNWPacket answer = VNWPacket.Read(_Reader);
                        // If the server sends NOTICE, NOTICE, then OK, two handlers run and the OK
                        // packet is returned.
                        if (answer.Command != "NOTICE")
                            return answer;
                        VNWNoticeHandler handler;
                        // Only the lookup holds the _Notices lock; the handler runs outside it.
                        lock (_Notices)
                            _Notices.TryGetValue(answer.Argument, out handler);
                        handler?.Invoke(this, answer.Argument, answer.Datas);
                    }
                }
                catch (IOException ex)
                {
                    // Disconnecting before the throw sets LinkState to Deconnecte and makes later
                    // Exchange calls fail at the _Writer check.
                    Disconnect();
                    throw new logger.UEG_Exception(ex, 33554590);
                }
            }
        }

        public void InterceptNotice(string Notice, VNWNoticeHandler Handler)
        {
            lock (_Notices)
                _Notices[Notice ?? ""] = Handler;
        }

        public void StopInterceptNotice(string Notice, VNWNoticeHandler Handler)
        {
            lock (_Notices)
                _Notices.Remove(Notice ?? "");
        }

        protected void Disconnect()
        {
            _Client?.Close();
            _Client = null;
            _Reader = null;
            _Writer = null;
            LinkState = VNWClientLinkState.NLLE_Deconnecte;
        }
    }
}

namespace NetworkLayer.Comm
{
    public enum VNWCrypting
    {
        NoCrypting,
        Crypting
    }

    /// <summary>
    /// Un paquet : une commande, son argument et ses données
    /// </summary>
    public class VNWPacket
    {
        public string Command = "";
        public string Argument = "";
        public string Datas = "";
        public VNWCrypting Encryption = VNWCrypting.NoCrypting;

        public static VNWPacket BuildQuery(string Command, string Argument)
        {
            return new VNWPacket { Command = Command, Argument = Argument ?? "" };
        }

        public void SetEncryption(VNWCrypting Mode)
        {
            Encryption = Mode;
        }

        /// <summary>
        /// BinaryWriter.Write(string) writes a length prefix and then the UTF-8 bytes. Read reads
        /// the strings back in the same order. Flush sends the packet without waiting for more
        /// writes.
        /// </summary>
        public void Write(BinaryWriter Writer)
        {
            Writer.Write(Command);
            Writer.Write(Argument ?? "");
            Writer.Write(Datas ?? "");
            Writer.Flush();
        }

        public static VNWPacket Read(BinaryReader Reader)
        {
            return new VNWPacket { Command = Reader.ReadString(), Argument = Reader.ReadString(), Datas = Reader.ReadString() };
        }
    }
}
