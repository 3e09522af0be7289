namespace EmbeddedHttpServer
{
    /// <summary>
    /// Garde du serveur. La partie ne fait que la construire, par (serveur, 5, 5) : ni ses règles ni le sens
    /// des deux nombres n'y figurent, elle ne retient donc que son serveur.
    /// </summary>
    public class HttpGuard
    {
        /// <summary>
        /// Set once in the constructor. HttpServer builds its guard with itself as the server.
        /// </summary>
        public readonly HttpServer Server;

        /// <summary>
        /// The two integers are accepted but not kept.
        /// </summary>
        public HttpGuard(HttpServer server, int first, int second)
        {
            Server = server;
        }
    }
}
