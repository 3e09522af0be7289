using System;
using System.IO;
using System.Net;

namespace EmbeddedHttpServer
{
    /// <summary>
    /// Un point d'écoute du serveur : adresse, port et SSL.
    /// </summary>
    public struct ListenAddressDirective
    {
        public IPAddress Address { get; }
        public int Port { get; }
        public bool SSL { get; }

        public ListenAddressDirective(IPAddress address, int port, bool ssl)
        {
            Address = address;
            Port = port;
            SSL = ssl;
        }

        public override string ToString()
        {
            return new IPEndPoint(Address, Port) + (SSL ? " ssl" : "");
        }
    }

    /// <summary>
    /// Configuration du serveur HTTP embarqué.
    /// </summary>
    public class HttpConfig
    {
        /// <summary>
        /// Port du service, base du port SSL trouvé automatiquement.
        /// </summary>
        public int DefaultServicePort { get; set; } = 8080;

        /// <summary>
        /// Points d'écoute ; par défaut toutes les adresses IPv4 sur le port du service.
        /// </summary>
        public ListenAddressDirective[] BindAddresses { get; set; } = { new ListenAddressDirective(IPAddress.Any, 8080, false) };

        /// <summary>
        /// Nombre de requêtes traitées en même temps (emplacements de travail).
        /// </summary>
        public int MaxConcurrentRequests { get; set; } = 32;

        /// <summary>
        /// Dossier des certificats : &lt;domaine&gt;.pfx, et le/ pour ceux de Let's Encrypt.
        /// </summary>
        public string SSLCertsStorePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certs");

        /// <summary>
        /// Dossier des fichiers temporaires ; null pour le dossier temporaire du système.
        /// </summary>
        public string TmpPath { get; set; }

        /// <summary>
        /// Retourne le dossier des fichiers temporaires, créé s'il n'existe pas.
        /// </summary>
        public string GetTmpPathDir()
        {
            string dir = TmpPath ?? Path.GetTempPath();
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
