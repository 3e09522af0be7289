using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Net;
using TemplateObjet;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Exceptions;
using LoadResources;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Cette classe encode une réponse HTTP.
    /// </summary>
    public class HttpResponse : Stream
    {
        /// <summary>
        /// 1 &lt;&lt; 17 is 131072 bytes, the copy block used for range transfers.
        /// </summary>
        private const int __COPY_BUFFER_SIZE = 1 << 17; // 128Ko

        /// <summary>
        /// Date de la réponse courante.
        /// </summary>
        private DateTime _DateResponse = DateTime.UtcNow;
        /// <summary>
        /// Indique si les entêtes reliés à cette réponse ont déjà été transmis au réseau.
        /// </summary>
        private bool _HeaderSent = false;
        /// <summary>
        /// Obtient si les entêtes reliés à cette réponse ont déjà été transmis au réseau.
        /// </summary>
        public bool HeaderSent
        {
            get { return this._HeaderSent; }
        }
        /// <summary>
        /// Longueur des données transmises.
        /// </summary>
        private int _Length = 0;
        /// <summary>
        /// Flux de base de connexion réseau.
        /// </summary>
        private Stream _BaseStream;

        /// <summary>
        /// Code de la réponse HTTP courante.
        /// </summary>
        HttpStatusCode _ResponseCode = HttpStatusCode.OK;
        /// <summary>
        /// Code de la réponse HTTP courante.
        /// </summary>
        public HttpStatusCode ResponseCode
        {
            get { return this._ResponseCode; }
            set
            {
                // This and the other guarded setters throw once the status line and headers are on
                // the wire. Change them before the first Write or PostResponseHeaders.
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _ResponseCode = value;
            }
        }
        /// <summary>
        /// Status line.
        /// </summary>
        private string _ResponseStatusText = null;
        /// <summary>
        /// Obtient ou définit la chaîne de caractère représentant le status.
        /// </summary>
        public string ResponseStatusText
        {
            get { return this._ResponseStatusText; }
            set { this._ResponseStatusText = value; }
        }
        /// <summary>
        /// Chaîne de caractère précisant le type de contenu transmis au client.
        /// </summary>
        private string _ContentType = HttpContentTypes.Html;
        /// <summary>
        /// Obtient ou définit une chaîne de caractère précisant le type de contenu transmis au client.
        /// </summary>
        public string ContentType
        {
            get { return this._ContentType; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _ContentType = value;
            }
        }
        /// <summary>
        /// Liste des autres entêtes à inclure dans la réponse.
        /// </summary>
        private List<string> _HeadersMisc = null;
        /// <summary>
        /// Liste des cookies à transmettre dans la reponse.
        /// </summary>
        private List<HttpCookie> _Cookies = null;
        /// <summary>
        /// Durée max de mise en cache (en secondes).
        /// </summary>
        private int _MaxAge = 0;
        /// <summary>
        /// Durée max de mise en cache (en secondes).
        /// </summary>
        public int MaxAge
        {
            get { return this._MaxAge; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _MaxAge = value;
            }
        }
        /// <summary>
        /// Indique si le serveur accepte les ranges :)
        /// </summary>
        public bool _AcceptRanges = false;
        /// <summary>
        /// Obtient ou définit une valeur qui indique si le serveur accepte les ranges :)
        /// </summary>
        public bool AcceptRanges
        {
            get { return this._AcceptRanges; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _AcceptRanges = value;
            }
        }
        /// <summary>
        /// Délais d'attente avant un nouvel essai.
        /// </summary>
        private int _RetryAfter = 0;
        /// <summary>
        /// Obtient ou définit le délai d'attente ( en secondes ) avant un nouvel essai.
        /// </summary>
        public int RetryAfter
        {
            get { return this._RetryAfter; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _RetryAfter = value;
            }
        }
        /// <summary>
        /// Etag courant.
        /// </summary>
        private string _ETag = null;
        /// <summary>
        /// Obtient ou définit l'etag de la réponse.
        /// </summary>
        public string ETag
        {
            get { return this._ETag; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _ETag = value;
            }
        }
        /// <summary>
        /// Plage de données courante, utilisée pour documenter la réponse.
        /// </summary>
        private Range _ContentRange = null;
        /// <summary>
        /// Obtient ou définit la plage de données couramment retournée.
        /// </summary>
        public Range ContentRange
        {
            get { return this._ContentRange; }
            set
            {
                // Unlike the other setters this one has no header check. It only matters if set
                // before headers go out on a 206 response.
                _ContentRange = value;
            }
        }

        /// <summary>
        /// Longueur des données à transférer.
        /// Il est INDISPENSABLE de la compléter lorsque la réponse défini un entête additionnel.
        /// </summary>
        long _ContentLength = -1;
        /// <summary>
        /// Obtient ou définit la longueur des données à transférer.
        /// </summary>
        public long ContentLength
        {
            get { return this._ContentLength; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _ContentLength = value;
            }
        }
        /// <summary>
        /// Date de dernière modification des données retournées au client.
        /// </summary>
        DateTime _LastModified = new DateTime(2000, 1, 1);
        /// <summary>
        /// Obtient ou défini la date de la dernière modification de l'objet retourné au client.
        /// </summary>
        public DateTime LastModified
        {
            get { return this._LastModified; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _LastModified = value;
            }
        }
        /// <summary>
        /// URL de redirection.
        /// </summary>
        private string _Location = null;
        /// <summary>
        /// Obtient ou définit l'URL de redirection
        /// </summary>
        public string Location
        {
            get { return this._Location; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                _Location = value;
            }
        }
        /// <summary>
        /// Requête enregistrée pour la réponse courante.
        /// </summary>
        private readonly HttpRequest _OriginalRequest;
        /// <summary>
        /// Obtient la requête client associé à cette réponse.
        /// </summary>
        public HttpRequest Request
        {
            get { return this._OriginalRequest; }
        }
        /// <summary>
        /// Indique si la connexion doit être maintenue après la réponse.
        /// </summary>
        private bool _KeepAlive;
        /// <summary>
        /// Obtient ou définit si la connexion doit être maintenue après la réponse.
        /// La valeur n'est modifiable que si la requête client le permet.
        /// </summary>
        public bool KeepAlive
        {
            get { return this._KeepAlive; }
            set
            {
                if (_HeaderSent)
                    throw new HttpHeaderAlreadySentException();

                // A request that did not ask for keep-alive never gets it. Setting true is ignored
                // and _KeepAlive stays false.
                if (this._OriginalRequest.KeepAlive)
                    _KeepAlive = value;
            }
        }
        /// <summary>
        /// Emplacement virtuel employé pour le traitement de la requête.
        /// </summary>
        private readonly HttpVirtualSlot _VirtualSlot;
        /// <summary>
        /// Initialise une nouvelle réponse.
        /// </summary>
        /// <param name="virtualSlotUsed"></param>
        /// <param name="originalRequest"></param>
        /// <param name="networkStream"></param>
        internal HttpResponse(HttpVirtualSlot virtualSlotUsed, HttpRequest originalRequest, Stream networkStream)
        {
            this._VirtualSlot = virtualSlotUsed;
            this._BaseStream = networkStream;
            this._OriginalRequest = originalRequest;
            this._KeepAlive = originalRequest.KeepAlive;
        }

        /// <summary>
        /// Retourne le meilleur port disponible.
        /// </summary>
        /// <returns>le meilleur port, ou 0.</returns>
        public int GetSSLPort()
        {
            // An SSL request keeps its own port. Otherwise the client slot's guess is returned,
            // which may be 0.
            if (this._OriginalRequest.IsSSL)
                return this._OriginalRequest.URI.Port;

            return this._VirtualSlot._ClientSlot.GuessBestSSLPort();
        }

        /// <summary>
        /// Retourne l'URL où rediriger le visiteur afin qu'il passe par un canal sécurisé ( SSL ).
        /// </summary>
        /// <returns>la chaîne de caractère</returns>
        public string GetSSLRedirectURL()
        {
            string LocalHost = this._OriginalRequest.URI.Host;
            int SSLPort = this._VirtualSlot._ClientSlot.GuessBestSSLPort();

            // With no known SSL port there is nowhere to send the client. Callers get null.
            if (SSLPort == 0)
                return null;

            string userInfo = "";
            // A Basic login keeps only the user name in the redirect, so the browser can offer it
            // again on the HTTPS side.
            if (this._OriginalRequest._AuthorizationString != null)
            {
                string[] auth = this._OriginalRequest._AuthorizationString.Split(new char[] { ' ' });
                if (auth.Length == 2)
                {
                    if (auth[0].ToLower() == "basic")
                    {
                        // Credentials are decoded as ISO-8859-15. A malformed base64 part throws
                        // FormatException from Convert.FromBase64String.
                        string login_pass = Encoding.GetEncoding("ISO-8859-15").GetString(Convert.FromBase64String(auth[1]));
                        userInfo = Uri.EscapeDataString(login_pass.Split(new char[] { ':' })[0]) + "@"; // le nom seul : le mot de passe ne va pas dans l'URL
                    }
                }
            }
            return new Uri(Uri.UriSchemeHttps + "://" + userInfo + LocalHost + ":" + SSLPort + this._OriginalRequest.URI.PathAndQuery).ToString();
        }

        /// <summary>
        /// Effectue une redirection vers le site OK en SSL.
        /// </summary>
        public void DoSSLRedirect()
        {
            string BestSSLURL = this.GetSSLRedirectURL();
            if (BestSSLURL == null)
            {
                // Plain HTTP is refused with 403 rather than served when no SSL port exists.
                this.ResponseCode = HttpStatusCode.Forbidden;
                this.ContentType = HttpContentTypes.Html;
                this.Write("Port SSL non défini : impossible de continuer sur un canal non sécurisé !");
                return;
            }

            this.ResponseCode = HttpStatusCode.MovedPermanently;
            this.Location = BestSSLURL;
            // The server builds the 301 body; the Location header above is what the client
            // follows.
            this.Request.HttpServer.OnBuildGenericErrorPage(this, HttpStatusCode.MovedPermanently);
        }

        /// <summary>
        /// Emet une demande d'identification au client ( USER/PASS ).
        /// </summary>
        /// <param name="body">Code HTML complémentaire non différent de NULL.</param>
        /// <param name="realm">Nom de la zone d'authentification.</param>
        public void AskAuthentication(string body = "Une connexion est requise pour accéder à cette fonction.", string realm = null)
        {
            if (realm == null)
                realm = "vos identifiants sont requis";

            this.ContentType = HttpContentTypes.Html;
            this.ResponseCode = HttpStatusCode.Unauthorized;
            // Double quotes in the realm are backslash-escaped so they cannot end the quoted
            // parameter.
            this.AddMiscHeader(string.Format("WWW-Authenticate: Basic realm=\"{0}\"", realm.Replace("\"", "\\\"")));
            this.LWrite(body);
        }

        /// <summary>
        /// Emet une réponse de type erreur header.
        /// </summary>
        /// <param name="errorCode">Code HTTP de l'erreur à transmettre.</param>
        /// <param name="msg">Message complémentaire éventuel.</param>
        public void DoHttpError(HttpStatusCode errorCode = HttpStatusCode.NotFound, string msg = null)
        {
            this.ContentType = HttpContentTypes.Html;
            this.ResponseCode = errorCode;
            this.ResponseStatusText = msg;
            this.LWrite(msg ?? errorCode.ToString());
        }

        /// <summary>
        /// Définit le nom du fichier tel qu'il sera lu par le client.
        /// </summary>
        /// <param name="filename"></param>
        public void SetContentDisposition(string filename)
        {
            Version polarisUASupportedVersion = this.Request.VersionPolaris;
            // A null VersionPolaris, or version 5.16 or later, gets a quoted file name with
            // escaped quotes. Older reported versions get the unquoted form.
            if (polarisUASupportedVersion == null || polarisUASupportedVersion.Major > 5 || polarisUASupportedVersion.Major == 5 && polarisUASupportedVersion.Minor >= 16)
            {
                filename = filename.Replace("\"", "\\\"");
                this.AddMiscHeader("content-disposition: filename=\"" + filename + "\"");
            }
            else
            {
                this.AddMiscHeader("content-disposition: filename=" + filename ?? "");
            }
        }
         
        /// <summary>
        /// Construit une page des exceptions.
        /// </summary>
        /// <param name="ex">Exception à transmettre.</param>
        public void BuildExceptionPage(Exception ex)
        {
            this._OriginalRequest._VirtualSlot._AccessPoint.Server.OnBuildExceptionPage(this, ex);
        }
        /// <summary>
        /// Enregistre un en-tête additionnel à transmettre au client
        /// </summary>
        /// <param name="header">En-tête.</param>
        public void AddMiscHeader(string header)
        {
            if (this._HeadersMisc == null)
                this._HeadersMisc = new List<string>();
            this._HeadersMisc.Add(header);
        }

        /// <summary>
        /// Enregistre un cookie à transmettre avec la réponse.
        /// </summary>
        /// <param name="name">Nom du cookie</param>
        /// <param name="value">Valeur du cookie</param>
        /// <param name="isSecure">TRUE pour indiquer que le cookie doit être transmis seulement par le canal sécurisé.</param>
        /// <param name="maxAge">Durée de validité en seconde.</param>
        /// <param name="path">Chemin du cookie.</param>
        public void SetCookie(string name, string value, bool isSecure = true, int maxAge = 0, string path = "/")
        {
            if (this._Cookies == null)
                this._Cookies = new List<HttpCookie>();
            if (isSecure)
            {
                // On Local and Host links the Secure flag is dropped, so the cookie still comes
                // back over those links when they are plain HTTP.
                switch (this._OriginalRequest.LinkType)
                {
                    case LinkType.Local:
                    case LinkType.Host:
                        isSecure = false;
                        break;
                }
            }
            this._Cookies.Add(new HttpCookie(name, value, isSecure, maxAge, path));
        }

        /// <summary>
        /// Vérifie si la ressource n'a pas été modifiée et positionne le code HTTP adéquat.
        /// </summary>
        /// <param name="lastModifiedDate">Date de dernière modification de la ressource.</param>
        /// <param name="eTag">ETag de la réponse</param>
        /// <returns>TRUE si les ressources n'ont pas été modifiées : le flux des données doit être abandonné le cas échéant.</returns>
        public bool AssureNotModified(DateTime lastModifiedDate, string eTag)
        {
            // The date is sanitized before comparing because the match below is exact equality,
            // not "not later than".
            lastModifiedDate = HttpResource.SanitizeDateTime(lastModifiedDate);
            // A year of 2000 or earlier counts as no If-Modified-Since header. PostResponseHeaders
            // uses the same test for Last-Modified, and the default 2000-01-01 is unset.
            bool dateIsSet = this._OriginalRequest.IfModifiedSince.Year > 2000;
            bool eTagIsSet = (this._OriginalRequest.IfNoneMatch != null) && (this._OriginalRequest.IfNoneMatch != "") && (eTag != null);
            // When both validators are present, both must match for a 304.
            if (dateIsSet && eTagIsSet)
            {
                if (lastModifiedDate == this._OriginalRequest.IfModifiedSince && eTag == this._OriginalRequest.IfNoneMatch)
                {
                    this.ResponseCode = HttpStatusCode.NotModified;
                    return true;
                }
            }
            else if (dateIsSet)
            {
                if (lastModifiedDate == this._OriginalRequest.IfModifiedSince)
                {
                    this.ResponseCode = HttpStatusCode.NotModified;
                    return true;
                }
            }
            else if (eTagIsSet)
            {
                if (eTag == this._OriginalRequest.IfNoneMatch)
                {
                    this.ResponseCode = HttpStatusCode.NotModified;
                    return true;
                }
            }
            // Validators are stored only when the resource is sent in full. On a 304 the fields
            // keep their earlier values.
            this._LastModified = lastModifiedDate;
            this._ETag = eTag;
            return false;
        }

        /// <summary>
        /// Vérifie si la ressource indiquée n'a pas été modifiée et positionne le code HTTP adéquat.
        /// </summary>
        /// <param name="filename">Nom du fichier dont il faut vérifier la fraîcheur.</param>
        /// <returns>TRUE si les ressources n'ont pas été modifiées : le flux des données doit être abandonné le cas échéant.</returns>
        public bool AssureNotModifiedOnResourceFromFilename(string filename)
        {
            long docLength;
            using (Stream fs = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                docLength = fs.Length;
            }
            DateTime docDate = HttpResource.SanitizeDateTime(System.IO.File.GetLastWriteTimeUtc(filename));
            // The tag is the ticks of the sanitized write time, a dot, then the byte length, e.g.
            // ticks 5 and 1024 bytes give "5.1024". A change to either date or size changes the
            // tag.
            string eTag = docDate.Ticks.ToString() + "." + docLength.ToString();
            return this.AssureNotModified(docDate, eTag);
        }

        /// <summary>
        /// Ecrit une portion d'un tableau de caractères.
        /// </summary>
        /// <param name="str">Texte à transmettre au client.</param>
        /// <param name="index">Position du premier caractère.</param>
        /// <param name="count">Nombre de caractères.</param>
        public void Write(char[] str, int index, int count)
        {
            // All text overloads encode as UTF-8 whatever ContentType says.
            byte[] buf = Encoding.UTF8.GetBytes(str, index, count);
            this.Write(buf, 0, buf.Length);
        }
        /// <summary>
        /// Ecrit du texte.
        /// </summary>
        /// <param name="str">Texte à transmettre au client.</param>
        public void Write(string str)
        {
            byte[] buf = Encoding.UTF8.GetBytes(str);
            this.Write(buf, 0, buf.Length);
        }
        /// <summary>
        /// Ecrit une ligne de texte suivi d'un saut de ligne.
        /// </summary>
        /// <param name="str">Texte à transmettre au client.</param>
        public void WriteLine(string str)
        {
            byte[] buf = Encoding.UTF8.GetBytes(str + "\n");
            this.Write(buf, 0, buf.Length);
        }
        /// <summary>
        /// Ecrit du texte formaté.
        /// </summary>
        /// <param name="str">Texte à transmettre au client.</param>
        /// <param name="args">Paramètres supplémentaires.</param>
        public void Write(string str, params object[] args)
        {
            // The text goes through string.Format, so literal braces in str must be doubled.
            byte[] buf = Encoding.UTF8.GetBytes(string.Format(str, args));
            this.Write(buf, 0, buf.Length);
        }
        /// <summary>
        /// Ecrit du texte.
        /// </summary>
        /// <param name="str">Texte à transmettre au client.</param>
        public void LWrite(string str)
        {
            byte[] buf = Encoding.UTF8.GetBytes(str);
            this.Write(buf, 0, buf.Length);
        }
        /// <summary>
        /// Ecrit du texte formaté.
        /// </summary>
        /// <param name="str">Texte à transmettre au client.</param>
        /// <param name="args">Arguments de formatage</param>
        public void LWrite(string str, params object[] args)
        {
            byte[] buf = Encoding.UTF8.GetBytes(string.Format(str, args));
            this.Write(buf, 0, buf.Length);
        }

        #region Implémentation de <see cref="Stream"/>
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }

        /// <summary>
        /// Counts bytes handed to Write after the headers, before any compression or chunk framing.
        /// Data still held in the TmpStream buffer is not counted.
        /// </summary>
        public override long Length { get { return this._Length; } }
        public override long Position
        {
            get { return this._Length; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

        public override void SetLength(long value) { throw new NotSupportedException(); }
        #endregion

        /// <summary>
        /// This flushes only the current base stream, which after headers may be the chunked or
        /// compressing wrapper. Buffered data waits for FlushBuffer.
        /// </summary>
        public override void Flush()
        {
            this._BaseStream.Flush();
        }

        /// <summary>
        /// Demande à ce que la compression ne soit pas effectuée sur le contenu de cette réponse.
        /// </summary>
        public void PreventZip()
        {
            this._OriginalRequest._DisableZip();
        }

        /// <summary>
        /// Envoie les différents entêtes au navigateur.
        /// </summary>
        public void PostResponseHeaders()
        {
            if (this._HeaderSent)
                return;
            // _BaseStream may be replaced below by chunking and compression wrappers. The headers
            // themselves must go raw to the network stream kept here.
            Stream OriginalBaseStream = this._BaseStream;
            // The flag is set first so later setters throw and a repeated call returns at once.
            this._HeaderSent = true;

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(
                "HTTP/1.1 {0} {1}\r\n",
                (int)this._ResponseCode,
                this._ResponseStatusText ?? this._ResponseCode.ToString()
            );
            sb.Append("Server: ");
            sb.Append(this._VirtualSlot._AccessPoint.Server.ServerTag);
            sb.Append("\r\n");
            sb.Append("Date: ");
            sb.Append(this._DateResponse.ToString("r"));
            sb.Append("\r\n");

            // A MaxAge of 0 forbids all caching rather than allowing zero-second caching.
            if (this._MaxAge == 0)
            {
                sb.Append("Cache-control: no-cache, no-store, must-revalidate\r\n");
            }
            else
            {
                sb.Append("Cache-control: max-age=");
                sb.Append(this._MaxAge);
                sb.Append("\r\n");
            }

            if (this._RetryAfter > 0)
            {
                sb.Append("Retry-After: ");
                sb.Append(this._RetryAfter);
                sb.Append("\r\n");
            }

            if (this._ETag != null)
            {
                sb.Append("ETag: ");
                sb.Append(this._ETag);
                sb.Append("\r\n");
            }

            if (this._Location != null)
            {
                sb.Append("Location: ");
                sb.Append(this._Location);
                sb.Append("\r\n");
            }

            if (this._AcceptRanges)
            {
                sb.Append("Accept-Ranges: bytes\r\n");
            }

            if (this._HeadersMisc != null)
            {
                foreach (string str in this._HeadersMisc)
                {
                    sb.Append(str);
                    sb.Append("\r\n");
                }
            }

            // A 304 carries no entity headers and no body. The stream is not wrapped for chunking
            // or compression either.
            if (this._ResponseCode != HttpStatusCode.NotModified)
            {
                if (this._LastModified.Year > 2000)
                {
                    sb.Append("Last-Modified: ");
                    sb.Append(this._LastModified.ToString("r"));
                    sb.Append("\r\n");
                }
                sb.Append("Content-Type: ");
                sb.Append(this._ContentType);
                sb.Append("\r\n");

                HttpCompressionMethod compressionMode = HttpCompressionMethod.none;
                // Compression applies only to text, JavaScript and JSON with a length not known to
                // be 0, with gzip preferred over deflate. The length is reset to -1 because the
                // compressed size is unknown, which forces chunked transfer.
                if (this._ContentLength != 0)
                {
                    HttpCompressionMethod clientSupportedEncoding = this._OriginalRequest.AcceptEncoding;
                    if (clientSupportedEncoding != HttpCompressionMethod.none)
                    {
                        if (this._ContentType.StartsWith("text/") || this._ContentType.StartsWith("application/javascript") || this._ContentType.StartsWith("application/json"))
                        {
                            if ((clientSupportedEncoding & HttpCompressionMethod.gzip) == HttpCompressionMethod.gzip)
                            {
                                compressionMode = HttpCompressionMethod.gzip;
                                this._ContentLength = -1;
                            }
                            else if ((clientSupportedEncoding & HttpCompressionMethod.deflate) == HttpCompressionMethod.deflate)
                            {
                                compressionMode = HttpCompressionMethod.deflate;
                                this._ContentLength = -1;
                            }
                        }
                    }
                }

                // An unknown length means chunked transfer. The 32768-byte buffer groups small
                // writes into larger chunks.
                if (this._ContentLength < 0)
                {
                    sb.Append("Transfer-Encoding: chunked\r\n");
                    this._BaseStream = new System.IO.BufferedStream(new ChunkedTransfertStream(this._BaseStream, true), 32768);
                }
                else
                {
                    sb.AppendFormat("Content-Length: {0}\r\n", this._ContentLength);
                }

                // Content-Range is written only for a single-range 206. Multipart responses carry
                // one per part in the body.
                switch (this._ResponseCode)
                {
                    case HttpStatusCode.PartialContent:
                        if (this._ContentRange != null)
                        {
                            sb.AppendFormat(
                                "Content-Range: bytes {0}-{1}/{2}\r\n",
                                this._ContentRange.Begin,
                                this._ContentRange.End,
                                this._ContentRange.DocumentLength
                            );
                        }
                        break;
                }

                // The compressor is stacked on top of the chunked writer, so the body is
                // compressed first and the compressed bytes are then framed in chunks.
                switch (compressionMode)
                {
                    case HttpCompressionMethod.deflate:
                        this._BaseStream = new DeflateStream(this._BaseStream, CompressionMode.Compress);
                        sb.Append("Content-Encoding: deflate\r\n");
                        break;
                    case HttpCompressionMethod.gzip:
                        this._BaseStream = new GZipStream(this._BaseStream, CompressionMode.Compress);
                        sb.Append("Content-Encoding: gzip\r\n");
                        break;
                }
            }

            if (this._Cookies != null)
            {
                foreach (HttpCookie hck in this._Cookies)
                {
                    hck.RenderCookie(sb);
                }
            }

            // HTTP/1.1 connections stay open by default, so only the closing case needs a header.
            if (!this._KeepAlive)
            {
                sb.Append("Connection: close\r\n");
            }
            sb.Append("\r\n");

            // Headers are encoded as ASCII, so any non-ASCII character in a value is sent as '?'.
            byte[] buf = Encoding.ASCII.GetBytes(sb.ToString());
            // The slot shows the writing state during the network write and gets its earlier state
            // back even if the write throws.
            HttpVirtualSlotStates saveState = this._VirtualSlot._State;
            this._VirtualSlot._State = HttpVirtualSlotStates.writing;
            try
            {
                OriginalBaseStream.Write(buf, 0, buf.Length);
            }
            finally
            {
                this._VirtualSlot._State = saveState;
            }
            // A HEAD response ends after the headers. Later body writes go to a DummyStream and
            // the network stream is closed.
            if (this._OriginalRequest.Method == "HEAD")
            {
                this._BaseStream = new DummyStream();
                OriginalBaseStream.Close();
            }
        }

        /// <summary>
        /// Sans effet : la fermeture effective est réalisée par <see cref="InternalClose"/>.
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Ferme la réponse et le flux réseau.
        /// </summary>
        internal void InternalClose()
        {
            if (!this._HeaderSent)
            {
                // A response that wrote nothing and set no length is sent with Content-Length: 0
                // instead of an empty chunked body.
                if (this._ContentLength == -1 && this._Length == 0)
                    this._ContentLength = 0;
                this.PostResponseHeaders();
            }
            this._BaseStream.Close();
            base.Close();
        }

        /// <summary>
        /// Transmet un tableau d'octets au client.
        /// </summary>
        /// <param name="buffer">Données à transmettre.</param>
        /// <param name="offset">Décalage à partir du quel il faut commencer la lecture.</param>
        /// <param name="count">Nombre d'octets à écrire.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // While buffering, bytes go to the TmpStream and headers are not sent, so status and
            // headers can still change.
            if (this._BufferStream == null)
            {
                HttpVirtualSlotStates saveState = this._VirtualSlot._State;
                this._VirtualSlot._State = HttpVirtualSlotStates.writing;
                try
                {
                    if (!this._HeaderSent)
                        this.PostResponseHeaders();
                    this._BaseStream.Write(buffer, offset, count);
                    this._Length += count;
                }
                finally
                {
                    this._VirtualSlot._State = saveState;
                }
            }
            else
                this._BufferStream.Write(buffer, offset, count);
        }

        #region Gestion de la mise en cache
        /// <summary>
        /// Flux destiné à la mise en cache des données avant envoi effectif au client.
        /// </summary>
        private TmpStream _BufferStream = null;

        /// <summary>
        /// Indique si la session HTTP courant bufferise la réponse.
        /// </summary>
        public bool IsBuffered { get { return this._BufferStream != null; } }

        /// <summary>
        /// Active la gestion de la mise en cache des données dans ce flux réseau.
        /// </summary>
        /// <param name="maxSizeInMb">Taille maximale d'utilisation de la mémoire.</param>
        public void BufferedResponse(int maxSizeInMb = 1)
        {
            if (this._BufferStream == null)
                this._BufferStream = TmpStream.CreateWithMb(maxSizeInMb);
        }

        /// <summary>
        /// Désactive la mise en cache des données dans ce flux réseau.
        /// </summary>
        public void DiscardBuffer()
        {
            if (this._BufferStream != null)
            {
                this._BufferStream.Dispose();
                this._BufferStream = null;
            }
        }

        /// <summary>
        /// Transmet les données du tampon d'envoi au client.
        /// </summary>
        /// <param name="reopenBuffer">TRUE pour rouvrir le tampon.</param>
        public void FlushBuffer(bool reopenBuffer = true)
        {
            TmpStream bStream = this._BufferStream;
            if (bStream != null)
            {
                // The limit is kept so the reopened buffer has the same size as the one being
                // sent.
                long retentionSize = bStream.MaxSizeBeforeDisk;
                // The buffer is detached before copying, so WriteFromStream's writes go to the
                // network instead of back into the stream being read.
                this._BufferStream = null;
                try
                {
                    bStream.Seek(0, SeekOrigin.Begin);
                    this.WriteFromStream(bStream);
                }
                finally
                {
                    bStream.Dispose();
                }
                if (reopenBuffer)
                    this._BufferStream = TmpStream.CreateWith(retentionSize);
            }
        }
        #endregion
        #region Gestion du fichier retourné
        /// <summary>
        /// Formate une plage de donnée à retourner au client.
        /// </summary>
        public class Range
        {
            /// <summary>
            /// Position où démarre les données.
            /// </summary>
            public long Begin;
            /// <summary>
            /// Position de fin des données.
            /// </summary>
            public long End;
            /// <summary>
            /// Taille du document total.
            /// </summary>
            public long DocumentLength;
            /// <summary>
            /// Longueur des données à retourner.
            /// </summary>
            public long Length { get { return this.End - this.Begin + 1; } }

            /// <summary>
            /// Initialise une nouvelle instance de l'objet range.
            /// </summary>
            /// <param name="begin"></param>
            /// <param name="end"></param>
            /// <param name="totalLength"></param>
            public Range(long begin, long end, long totalLength)
            {
                this.Begin = begin;
                this.End = end;
                this.DocumentLength = totalLength;
            }

            /// <summary>
            /// Analyse la chaîne client représentant des ranges.
            /// </summary>
            /// <param name="strToParse">Chaîne de caractère à analyser.</param>
            /// <param name="contentLength">Taille totale du document.</param>
            /// <returns>Une liste des ranges présentes dans la chaîne.</returns>
            /// <remarks>Si un range n'est pas reconnu ou ne peut pas être résolu, il sera écarté de la liste.</remarks>
            public static Range[] ParseFromString(string strToParse, long contentLength)
            {
                if ((strToParse == null) || (strToParse == ""))
                    return new Range[] { };
                List<Range> res = new List<Range>();

                foreach (string nextRange in strToParse.Split(new char[] { ',' }))
                {
                    Range matchRange = null;
                    string addr = nextRange.Trim();

                    // The "bytes=" unit is stripped from each item, though a header normally has
                    // it only on the first.
                    if (addr.StartsWith("bytes=", StringComparison.InvariantCultureIgnoreCase))
                        addr = addr.Substring(6);

                    // A suffix range takes the last N bytes: "-500" on a 10000-byte document gives
                    // 9500 to 9999.
                    if (addr.StartsWith("-"))
                    {
                        long resSub;
                        if (long.TryParse(addr.Substring(1), out resSub))
                            matchRange = new Range(contentLength - resSub, contentLength - 1, contentLength);
                    }
                    else if (addr.EndsWith("-"))
                    {
                        long resBegin;
                        if (long.TryParse(addr.Substring(0, addr.Length - 1), out resBegin))
                            matchRange = new Range(resBegin, contentLength - 1, contentLength);
                    }
                    else
                    {
                        // An item that is not two numbers around a dash is dropped silently.
                        // Bounds are checked only in WriteFromStream.
                        string[] subBounds = addr.Split(new char[] { '-' });
                        long resBegin, resEnd;
                        if (subBounds.Length == 2 && long.TryParse(subBounds[0], out resBegin) && long.TryParse(subBounds[1], out resEnd))
                            matchRange = new Range(resBegin, resEnd, contentLength);
                    }

                    if (matchRange != null)
                        res.Add(matchRange);
                }

                return res.ToArray();
            }
        }

        /// <summary>
        /// Définit le fichier à retourner ainsi que quelques informations mineures de type mime.
        /// </summary>
        /// <param name="stream">Flux contenant les données. Le flux doit être transmis avec un objet stream pouvant passer en mode seek, où autre système sophistiqué identifiant rapidement la différence entre deux fichiers.</param>
        /// <param name="contentType"></param>
        /// <param name="cacheDate"></param>
        public void WriteFromStream(Stream stream, string contentType, DateTime cacheDate)
        {
            this.ContentType = contentType;
            this.LastModified = cacheDate;
            this.WriteFromStream(stream);
        }

        /// <summary>
        /// Définit le fichier à retourner
        /// </summary>
        /// <param name="stream">Flux contenant les données. Le flux doit être transmis avec un objet stream pouvant passer en mode seek, où autre système sophistiqué identifiant rapidement la différence entre deux fichiers.</param>
        public void WriteFromStream(Stream stream)
        {
            Range[] usedRanges = null;
            using (this._OriginalRequest.Logs.Do("téléchargement des données"))
            {
                if (!this._HeaderSent)
                {
                    // A length set by the caller wins. Otherwise a seekable stream supplies it,
                    // and a stream that throws NotSupportedException leaves it unknown.
                    if (this._ContentLength < 0)
                    {
                        if (stream.CanSeek)
                        {
                            try
                            {
                                this._ContentLength = stream.Length;
                            }
                            catch (NotSupportedException) { }
                        }
                    }

                    // Ranges are honoured only before headers are sent and when the total length
                    // is known and positive. Otherwise the whole stream is sent.
                    if (this._ContentLength > 0 && this._OriginalRequest._RangeRequest != null)
                    {
                        try
                        {
                            usedRanges = Range.ParseFromString(this._OriginalRequest._RangeRequest, this._ContentLength);
                        }
                        catch
                        {
                            usedRanges = null;
                        }
                        if (usedRanges != null && usedRanges.Length > 0)
                        {
                            this._ResponseCode = HttpStatusCode.PartialContent;
                            long totalFile = this._ContentLength;
                            this._ContentLength = 0;
                            foreach (Range r in usedRanges)
                            {
                                // One bad range fails the request with 416 and an empty body, even
                                // if other ranges are valid. On 1000 bytes, "0-1000" fails because
                                // End must be at most 999.
                                if ((r.Length <= 0) || (r.Length > totalFile) || (r.End >= totalFile))
                                {
                                    this._ResponseCode = HttpStatusCode.RequestedRangeNotSatisfiable;
                                    this._ContentLength = 0;
                                    return;
                                }
                                // The body length is the sum of the ranges: 0-99 and 200-299 give
                                // 200.
                                this._ContentLength += r.Length;
                            }

                            byte[] tmpsep = null;
                            string boundary = null;
                            if (usedRanges.Length == 1)
                                this._ContentRange = usedRanges[0];
                            else
                            {
                                // The boundary is built from the current UTC ticks. Each part
                                // starts with it, followed by the original content type.
                                boundary = "PC_BOUND_" + DateTime.UtcNow.Ticks.ToString();
                                tmpsep = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n" + "Content-Type: " + this._ContentType + "\r\n");
                                this._ContentType = "multipart/byteranges; boundary=" + boundary;
                                this._ContentLength = -1; // les entêtes des parties s'ajoutent aux données : envoi en chunked
                            }
                            byte[] copyBuffer = new byte[__COPY_BUFFER_SIZE];
                            foreach (Range r in usedRanges)
                            {
                                using (this._OriginalRequest.Logs.Do("téléchargement des données de {0} à {1}/{2}", r.Begin, r.End, r.DocumentLength))
                                {
                                    // Range responses seek, so the stream must support Seek here.
                                    stream.Seek(r.Begin, SeekOrigin.Begin);
                                    long contentLv = r.Length;
                                    long contentRv = 0;
                                    if (usedRanges.Length > 1)
                                    {
                                        this.Write(tmpsep, 0, tmpsep.Length);
                                        this.Write("Content-Range: bytes {0}-{1}/{2}\r\n\r\n", r.Begin, r.End, r.DocumentLength);
                                    }
                                    while (contentRv < contentLv)
                                    {
                                        this._OriginalRequest.Logs.DoStep("{0:p0}", (double)contentRv / (double)contentLv);

                                        long remaining = contentLv - contentRv;
                                        int rd = stream.Read(copyBuffer, 0, (remaining > copyBuffer.Length) ? copyBuffer.Length : (int)remaining);
                                        // A stream ending before the range is complete aborts the
                                        // response. Headers already promised more bytes.
                                        if (rd == 0)
                                            throw new IOException("Problème dans la lecture des données");
                                        contentRv += rd;

                                        this.Write(copyBuffer, 0, rd);
                                    }
                                }
                            }
                            if (boundary != null)
                                this.Write("\r\n--{0}--\r\n", boundary);
                        }
                    }
                }

                // With no usable ranges the stream is copied in 32768-byte blocks until Read
                // returns 0. The length serves only for progress logging.
                if ((usedRanges == null) || (usedRanges.Length == 0))
                {
                    byte[] fileBuffer = new byte[1 << (15)];
                    int rdc;
                    long documentRead = 0;
                    long documentMax = this._ContentLength;
                    do
                    {
                        if (documentMax > 0)
                            this._OriginalRequest.Logs.DoStep("{0:p0} - {1} / {2}", (double)documentRead / (double)documentMax, LoadPack.FormatSize(false, documentRead), LoadPack.FormatSize(false, documentMax));
                        else
                            this._OriginalRequest.Logs.DoStep("@{0}", documentRead);

                        rdc = stream.Read(fileBuffer, 0, fileBuffer.Length);
                        if (rdc > 0)
                        {
                             this.Write(fileBuffer, 0, rdc);
                            documentRead += rdc;
                        }
                    }
                    while (rdc > 0);
                }
            }
        }
        #endregion
    }
}
