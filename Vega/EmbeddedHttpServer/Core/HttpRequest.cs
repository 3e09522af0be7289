using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using EmbeddedHttpServer.Constants;
using logger;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Une requête HTTP lue sur la connexion : ligne de requête et entêtes.
    /// </summary>
    public class HttpRequest
    {
        internal readonly HttpVirtualSlot _VirtualSlot;
        /// <summary>
        /// Entête Range brut, ou null.
        /// </summary>
        internal string _RangeRequest;
        /// <summary>
        /// Entête Authorization brut ("Basic xxx"), ou null.
        /// </summary>
        internal string _AuthorizationString;
        internal HttpSession _Session;

        private readonly IPAddress _RemoteAddress;
        private HttpCompressionMethod _AcceptEncoding = HttpCompressionMethod.none;
        private LinkType? _LinkType;

        public string Method { get; }
        public Uri URI { get; }
        public bool KeepAlive { get; }
        public ULog Logs { get; }

        /// <summary>
        /// Entêtes de la requête, par nom en minuscules.
        /// </summary>
        public HttpHeadersCollection Headers { get; } = new HttpHeadersCollection();
        public NameValueCollection QueryData { get; }
        public NameValueCollection Cookies { get; } = new NameValueCollection();

        /// <summary>
        /// Date If-Modified-Since en UTC ; DateTime.MinValue si absente.
        /// </summary>
        public DateTime IfModifiedSince { get; }
        public string IfNoneMatch { get { return Headers["if-none-match"]; } }

        /// <summary>
        /// Version du client Polaris (User-Agent "Polaris/x.y"), null pour un autre client.
        /// </summary>
        public Version VersionPolaris { get; }

        /// <summary>
        /// Utilisateur dont les identifiants Basic ont été acceptés par le serveur, sinon null.
        /// </summary>
        public string AuthenticatedUser { get; internal set; }

        public bool IsSSL { get { return _VirtualSlot._AccessPoint.IsSSL; } }
        public HttpServer HttpServer { get { return _VirtualSlot._AccessPoint.Server; } }
        public HttpCompressionMethod AcceptEncoding { get { return _AcceptEncoding; } }
        public HttpSession Session { get { return _Session; } }

        public LinkType LinkType
        {
            get
            {
                if (_LinkType == null)
                    _LinkType = HttpServer.GetLinkType(_RemoteAddress);
                return _LinkType.Value;
            }
        }

        /// <summary>
        /// Analyse la requête ; lève une FormatException si elle est mal formée.
        /// </summary>
        internal HttpRequest(HttpVirtualSlot slot, ULog logs, IPAddress remoteAddress, IPEndPoint local, string requestLine, List<string> headerLines)
        {
            _VirtualSlot = slot;
            _RemoteAddress = remoteAddress;
            Logs = logs;

            string[] parts = requestLine.Split(' ');
            if (parts.Length != 3 || !parts[2].StartsWith("HTTP/1."))
                throw new FormatException("ligne de requête invalide : " + requestLine);
            Method = parts[0].ToUpperInvariant();

            foreach (string line in headerLines)
            {
                int sep = line.IndexOf(':');
                if (sep > 0)
                    Headers.Add(line.Substring(0, sep).Trim().ToLowerInvariant(), line.Substring(sep + 1).Trim());
            }

            string host = Headers["host"] ?? local.ToString();
            Uri uri;
            if (!Uri.TryCreate((IsSSL ? "https://" : "http://") + host + parts[1], UriKind.Absolute, out uri))
                throw new FormatException("adresse invalide : " + parts[1]);
            URI = uri;
            QueryData = HttpUtility.ParseQueryString(uri.Query);

            string connection = (Headers["connection"] ?? "").ToLowerInvariant();
            KeepAlive = parts[2] == "HTTP/1.0" ? connection.Contains("keep-alive") : !connection.Contains("close");

            string encoding = (Headers["accept-encoding"] ?? "").ToLowerInvariant();
            if (encoding.Contains("gzip")) _AcceptEncoding |= HttpCompressionMethod.gzip;
            if (encoding.Contains("deflate")) _AcceptEncoding |= HttpCompressionMethod.deflate;

            DateTime ims;
            if (DateTime.TryParseExact(Headers["if-modified-since"], "r", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out ims))
                IfModifiedSince = ims;

            foreach (string cookie in (Headers["cookie"] ?? "").Split(';'))
            {
                int eq = cookie.IndexOf('=');
                if (eq > 0)
                    Cookies[cookie.Substring(0, eq).Trim()] = cookie.Substring(eq + 1).Trim();
            }

            Match polaris = Regex.Match(Headers["user-agent"] ?? "", @"Polaris/(\d+(\.\d+)+)");
            if (polaris.Success)
                VersionPolaris = new Version(polaris.Groups[1].Value);

            _RangeRequest = Headers["range"];
            _AuthorizationString = Headers["authorization"];
            _Session = HttpServer.SessionsManager?.FetchById(Cookies["SESSION_ID"]);
        }

        /// <summary>
        /// Le contenu de la réponse ne sera pas compressé.
        /// </summary>
        internal void _DisableZip()
        {
            _AcceptEncoding = HttpCompressionMethod.none;
        }
    }
}
