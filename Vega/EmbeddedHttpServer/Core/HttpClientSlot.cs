/*
 * Serves one accepted TCP connection on its own background thread. Run either wraps the socket in
 * TLS 1.2 or, on plain connections, sniffs the first bytes and hands non-HTTP traffic to the
 * server. It then calls ServeNext until the connection should close. ServeNext reads the request
 * line and headers through ReadLine, skips any body, and dispatches the request to a registered
 * resource or to the server's OnRequest. ReadLine, Skip and LooksLikeHttp share one buffer whose
 * unread bytes sit at Datas[Offset .. Offset+Length), and the slot state records the current phase
 * so StopIfInactive can drop connections that sit idle between requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using EmbeddedHttpServer.Constants;
using logger;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Une connexion client : lit ses requêtes, les sert, et la garde ouverte tant que le client le permet.
    /// </summary>
    internal class HttpClientSlot
    {
        /// <summary>
        /// Latin-1 maps each byte to exactly one char, so header bytes always convert without
        /// decoding errors.
        /// </summary>
        private static readonly Encoding _Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private readonly HttpVirtualSlot _Slot;
        private readonly ULog _Logs;
        private readonly TcpClient _Tcp;
        private readonly HttpBuffer _Buffer = new HttpBuffer(32768);

        /// <summary>
        /// Adresse du client.
        /// </summary>
        internal readonly IPAddress _IPAddress;

        public HttpClientSlot(HttpVirtualSlot slot, ULog logs, TcpClient tcp)
        {
            _Slot = slot;
            _Logs = logs;
            _Tcp = tcp;
            _IPAddress = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address;
            // The state starts as waiting here, so StopIfInactive can close the socket even before
            // Run has started.
            _Slot._State = HttpVirtualSlotStates.waiting;
        }

        private HttpServer Server { get { return _Slot._AccessPoint.Server; } }

        /// <summary>
        /// Sert la connexion sur son propre fil, sans bloquer l'acceptation des suivantes.
        /// </summary>
        public void Start()
        {
            new Thread(Run) { IsBackground = true, Name = "HTTP " + _IPAddress }.Start();
        }

        /// <summary>
        /// Coupe la connexion.
        /// </summary>
        public void Stop()
        {
            _Tcp.Close();
        }

        /// <summary>
        /// Coupe la connexion si elle attend une requête.
        /// </summary>
        public void StopIfInactive()
        {
            if (_Slot._State == HttpVirtualSlotStates.waiting)
                _Tcp.Close();
        }

        /// <summary>
        /// Port d'écoute SSL du serveur, ou 0 s'il n'en a pas.
        /// </summary>
        public int GuessBestSSLPort()
        {
            // Returns the port of the first listen directive flagged SSL, in enumeration order.
            foreach (ListenAddressDirective lad in Server.CurrentlyListenOn)
            {
                if (lad.SSL)
                    return lad.Port;
            }
            return 0;
        }

        private void Run()
        {
            HttpServer server = Server;
            // Becomes true once the raw socket has been passed to OnCompatibilityRequired and that
            // call accepted it; the finally block then leaves the socket open.
            bool handedOver = false;
            try
            {
                if (server._UseStatistics)
                    Interlocked.Increment(ref _Slot._AccessPoint._IOStats.Connections);
                NetworkStream ns = _Tcp.GetStream();
                Stream stream = ns;
                if (_Slot._AccessPoint.IsSSL)
                {
                    SslStream ssl = new SslStream(ns, false);
                    // No client certificate is requested, only TLS 1.2 is allowed, and certificate
                    // revocation is not checked.
                    ssl.AuthenticateAsServer(server.SSLCertificate, false, SslProtocols.Tls12, false);
                    stream = ssl;
                }
                else
                {
                    // Une requête HTTP commence par une méthode en majuscules suivie d'une espace ; sinon l'hôte peut reprendre la connexion
                    _Buffer.Length = ns.Read(_Buffer.Datas, 0, _Buffer.Size);
                    // Zero bytes means the peer closed before sending anything; the finally block
                    // still closes the socket and frees the slot.
                    if (_Buffer.Length <= 0)
                        return;
                    if (!LooksLikeHttp())
                    {
                        // Only the bytes actually read are copied, so the handler receives exactly
                        // what was already consumed from the socket.
                        byte[] read = new byte[_Buffer.Length];
                        Buffer.BlockCopy(_Buffer.Datas, 0, read, 0, read.Length);
                        handedOver = server.OnCompatibilityRequired(ns, _Tcp, read);
                        return;
                    }
                }
                // On plain connections the sniffed bytes stay in _Buffer, so the first ReadLine
                // parses them before reading anything more.
                while (ServeNext(server, stream))
                {
                }
            }
            catch (Exception err)
            {
                // Any failure ends the connection here and is logged only at debug level,
                // including a failed TLS handshake, a malformed request line or a truncated body.
                _Logs.Debug("connexion {0} interrompue : {1}", _IPAddress, err.Message);
            }
            finally
            {
                if (!handedOver)
                    _Tcp.Close();
                // The slot is released on every exit path, including a handover.
                server.SetFree(_Slot);
            }
        }

        /// <summary>
        /// Lit et sert une requête ; false quand la connexion doit être fermée.
        /// </summary>
        private bool ServeNext(HttpServer server, Stream stream)
        {
            _Slot._State = HttpVirtualSlotStates.waiting;
            string requestLine;
            do
            {
                // Blank lines before the request line are ignored. A null line means the client
                // closed the connection, which ends the loop in Run.
                requestLine = ReadLine(stream);
                if (requestLine == null)
                    return false;
            }
            while (requestLine == "");

            _Slot._State = HttpVirtualSlotStates.reading;
            List<string> headers = new List<string>();
            for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
            {
                if (line == null)
                    return false;
                headers.Add(line);
            }
            // This is built outside the try below, so a FormatException from parsing escapes to
            // Run and closes the connection without sending a response.
            HttpRequest request = new HttpRequest(_Slot, _Logs, _IPAddress, (IPEndPoint)_Tcp.Client.LocalEndPoint, requestLine, headers);
            if (server._UseStatistics)
                Interlocked.Increment(ref _Slot._AccessPoint._IOStats.Requests);

            // Les données envoyées (PostData) ne sont pas exploitées : on les passe pour lire la requête suivante
            _Slot._State = HttpVirtualSlotStates.queueing;
            long postLength;
            // Without a Content-Length that parses as a number, no body bytes are skipped.
            if (long.TryParse(request.Headers["content-length"], out postLength))
                Skip(stream, postLength);

            _Slot._State = HttpVirtualSlotStates.executing;
            HttpResponse response = new HttpResponse(_Slot, request, new NonClosingStream(stream));
            bool sentBeforeError = false;
            try
            {
                Authorize(server, request, response);
                HttpResource resource;
                if (server._Resources.TryGetValue(Uri.UnescapeDataString(request.URI.AbsolutePath), out resource))
                {
                    resource.ServeResponse(response);
                }
                else
                {
                    // A 404 page is built only when the handler left the response untouched:
                    // nothing sent or buffered, status still OK and no content length set.
                    server.OnRequest(response);
                    // Personne n'a répondu à cette adresse
                    if (!response.HeaderSent && !response.IsBuffered && response.ResponseCode == HttpStatusCode.OK && response.ContentLength < 0)
                        server.OnBuildGenericErrorPage(response, HttpStatusCode.NotFound);
                }
                if (response.IsBuffered)
                    response.FlushBuffer(false);
            }
            catch (Exception err)
            {
                _Logs.Warning(err, request.Method + " " + request.URI);
                // This is captured before the error page is built. If headers had already gone
                // out, the return value below closes the connection instead of keeping it alive.
                sentBeforeError = response.HeaderSent;
                response.DiscardBuffer();
                response.BuildExceptionPage(err);
            }
            response.InternalClose();
            // The connection is reused only when the response allows keep-alive and no error
            // interrupted a response that was already being sent.
            return response.KeepAlive && !sentBeforeError;
        }

        /// <summary>
        /// Transmet les identifiants Basic au serveur ; acceptés, ils nomment l'utilisateur de la requête.
        /// </summary>
        private static void Authorize(HttpServer server, HttpRequest request, HttpResponse response)
        {
            string[] auth = (request._AuthorizationString ?? "").Split(' ');
            // The header is split on single spaces, so exactly one space must separate the scheme
            // from the credentials; the scheme is matched without regard to case.
            if (auth.Length == 2 && auth[0].ToLower() == "basic")
            {
                // Invalid base64 throws a FormatException, which ServeNext turns into an exception
                // page. The login is split at the first colon, so "user:pa:ss" gives user "user"
                // and password "pa:ss".
                string login = Encoding.GetEncoding("ISO-8859-15").GetString(Convert.FromBase64String(auth[1]));
                int sep = login.IndexOf(':');
                if (sep >= 0 && server.RequestAuthorization(response, login.Substring(0, sep), login.Substring(sep + 1)))
                    request.AuthenticatedUser = login.Substring(0, sep);
            }
        }

        private bool LooksLikeHttp()
        {
            int i = 0;
            // For example, "GET /" stops at i=3 on a space and passes, "get /" gives i=0 and
            // fails, and a buffer holding only "POST" passes because i reaches Length.
            while (i < _Buffer.Length && _Buffer.Datas[i] >= 'A' && _Buffer.Datas[i] <= 'Z')
                i++;
            return i > 0 && (i == _Buffer.Length || _Buffer.Datas[i] == ' ');
        }

        /// <summary>
        /// Lit une ligne terminée par LF, sans son CRLF ; null si le client a fermé la connexion.
        /// </summary>
        private string ReadLine(Stream stream)
        {
            while (true)
            {
                // Only the unread bytes starting at Offset are searched.
                int end = Array.IndexOf(_Buffer.Datas, (byte)'\n', _Buffer.Offset, _Buffer.Length);
                if (end >= 0)
                {
                    string line = _Latin1.GetString(_Buffer.Datas, _Buffer.Offset, end - _Buffer.Offset).TrimEnd('\r');
                    // For example, with Offset 0 and Length 6 holding "AB\r\nCD", end is 3 and the
                    // line is "AB". Length then drops by 4 to 2 and Offset becomes 4, leaving "CD"
                    // unread.
                    _Buffer.Length -= end + 1 - _Buffer.Offset;
                    _Buffer.Offset = end + 1;
                    return line;
                }
                if (_Buffer.Offset > 0)
                {
                    // Unread bytes are moved to the front so the next read can fill all of the
                    // remaining space.
                    Buffer.BlockCopy(_Buffer.Datas, _Buffer.Offset, _Buffer.Datas, 0, _Buffer.Length);
                    _Buffer.Offset = 0;
                }
                // A single line that fills the whole 32768-byte buffer without an LF is rejected;
                // the buffer is never grown.
                if (_Buffer.Length == _Buffer.Size)
                    throw new FormatException("entête trop long");
                int rd = stream.Read(_Buffer.Datas, _Buffer.Length, _Buffer.Size - _Buffer.Length);
                if (rd <= 0)
                    return null;
                _Buffer.Length += rd;
            }
        }

        /// <summary>
        /// Passe count octets de la connexion.
        /// </summary>
        private void Skip(Stream stream, long count)
        {
            // Buffered bytes count first. For example, a count of 100 with 30 bytes buffered
            // advances Offset by 30 and empties the buffer; the other 70 bytes are then read into
            // the start of Datas and discarded.
            int inBuffer = (int)Math.Min(count, _Buffer.Length);
            _Buffer.Offset += inBuffer;
            _Buffer.Length -= inBuffer;
            count -= inBuffer;
            while (count > 0)
            {
                int rd = stream.Read(_Buffer.Datas, 0, (int)Math.Min(count, _Buffer.Size));
                // If the stream ends before the announced length, this throws outside ServeNext's
                // try, and Run catches it and closes the connection.
                if (rd <= 0)
                    throw new EndOfStreamException();
                count -= rd;
            }
        }
    }
}
