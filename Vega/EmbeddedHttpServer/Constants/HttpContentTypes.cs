namespace EmbeddedHttpServer.Constants
{
    /// <summary>
    /// Définition des préfixes alias des Content-Type supportés.
    /// </summary>
    public static class HttpContentTypes
    {
        /// <summary>
        /// Texte brut UTF8
        /// </summary>
        public const string TextPlain = "text/plain; charset=utf-8";
        /// <summary>
        /// Données XML 
        /// </summary>
        public const string Xml = "text/xml; charset=utf-8";
        /// <summary>
        /// Données HTML 
        /// </summary>
        public const string Html = "text/html; charset=utf-8";
    }
}
