using System;
using System.IO;
using EmbeddedHttpServer.Constants;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Une ressource servie telle quelle par le serveur, rangée par son chemin.
    /// </summary>
    public abstract class HttpResource
    {
        protected string _ContentType;

        /// <summary>
        /// Chemin de la ressource dans l'URL ; les '\' de Path.Combine deviennent des '/'.
        /// </summary>
        internal readonly string _Path;

        public string ContentType { get { return _ContentType; } }

        public abstract DateTime ResourceLastModifiedDate { get; }
        public abstract string ETag { get; }
        public abstract int MaxAge { get; }
        public abstract long ContentLength { get; }

        protected HttpResource(string path)
        {
            _Path = path.Replace('\\', '/');
        }

        protected abstract void OnServeResponse(HttpResponse response);

        /// <summary>
        /// Sert la ressource : entêtes de cache, puis 304 si le client l'a déjà, sinon les données.
        /// </summary>
        internal void ServeResponse(HttpResponse response)
        {
            response.ContentType = ContentType;
            response.MaxAge = MaxAge;
            if (!response.AssureNotModified(ResourceLastModifiedDate, ETag))
                OnServeResponse(response);
        }

        /// <summary>
        /// Type de contenu selon l'extension ; accepte un chemin ou une extension (".js").
        /// </summary>
        public static string GetContentTypeFromFileExtension(string pathOrExtension)
        {
            switch (System.IO.Path.GetExtension(pathOrExtension).ToLowerInvariant())
            {
                case ".htm":
                case ".html": return HttpContentTypes.Html;
                case ".txt": return HttpContentTypes.TextPlain;
                case ".xml": return HttpContentTypes.Xml;
                case ".css": return "text/css";
                case ".js": return "application/javascript";
                case ".json": return "application/json";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".ico": return "image/x-icon";
                case ".svg": return "image/svg+xml";
                case ".pdf": return "application/pdf";
                case ".zip": return "application/zip";
                default: return "application/octet-stream";
            }
        }

        /// <summary>
        /// Date en UTC tronquée à la seconde, comme elle circule dans les entêtes HTTP.
        /// </summary>
        public static DateTime SanitizeDateTime(DateTime date)
        {
            if (date.Kind == DateTimeKind.Local)
                date = date.ToUniversalTime();
            return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }
    }

    /// <summary>
    /// resource.Path est une propriété d'extension : une propriété d'instance masquerait System.IO.Path
    /// dans les ressources dérivées, qui l'appellent par son nom court (HttpResourceFromStream).
    /// </summary>
    public static class HttpResourceExtensions
    {
        extension(HttpResource resource)
        {
            public string Path { get { return resource._Path; } }
        }
    }
}
