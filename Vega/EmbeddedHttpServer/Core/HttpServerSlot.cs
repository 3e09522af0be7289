using System.Net.Sockets;
using System.Text;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Cette classe représente un accès au serveur HTTP.
    /// </summary>
    internal class HttpServerSlot
    {
        /// <summary>
        /// Le serveur hôte.
        /// </summary>
        public readonly HttpServer Server;
        /// <summary>
        /// Socket ciblant le port d'écoute.
        /// </summary>
        public readonly TcpListener TcpListener;
        /// <summary>
        /// Indique si la socket est une socket sécurisée SSL.
        /// </summary>
        public readonly bool IsSSL;
        /// <summary>
        /// Indique si la socket est fermée.
        /// </summary>
        public bool IsClosed = false;

        /// <summary>
        /// Référence sur l'instance des statistiques d'entrées/sorties.
        /// </summary>
        internal readonly IOStats _IOStats;

        /// <summary>
        /// Initialise le jeton d'accès.
        /// </summary>
        /// <param name="Server">Serveur hôte.</param>
        /// <param name="tcpListener">Socket.</param>
        /// <param name="isSSL">Indique si la socket est SSL.</param>
        /// <param name="statistics">Instance des statistiques IO</param>
        public HttpServerSlot(HttpServer Server, TcpListener tcpListener, bool isSSL, IOStats statistics)
        {
            // Stored as given without checks, so a null listener or stats instance stays null.
            this.Server = Server;
            this.TcpListener = tcpListener;
            this.IsSSL = isSSL;
            this._IOStats = statistics;
        }

        /// <summary>
        /// Returns the listen address directive of this server slot.
        /// </summary>
        /// <returns>An instance of the <see cref="ListenAddressDirective"/>.</returns>
        public ListenAddressDirective GetListenAddressDirective()
        {
            // The constructor accepts a null listener, so it is tested before use.
            TcpListener listener = this.TcpListener; // Get locally
            if (listener != null)
            {
                // LocalEndpoint is typed as EndPoint; the as-cast yields null for non-IP endpoints
                // rather than throwing.
                System.Net.IPEndPoint endpoint = listener.LocalEndpoint as System.Net.IPEndPoint;
                if (endpoint != null)
                {
                    return new ListenAddressDirective(
                        endpoint.Address,
                        endpoint.Port,
                        this.IsSSL
                    );
                }
            }

            // Returned when there is no listener or no IP endpoint; callers must handle this
            // default value.
            return default(ListenAddressDirective);
        }

        /// <summary>
        /// Représentation littérale de cette instance sous la forme [point d'écoute] [ssl].
        /// </summary>
        /// <returns>
        /// Un objet <see cref="string"/> qui représente cette instance.
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(this.TcpListener.LocalEndpoint.ToString());
            if (this.IsSSL) { sb.Append(" ssl"); }
            return sb.ToString();
        }
    }
}
