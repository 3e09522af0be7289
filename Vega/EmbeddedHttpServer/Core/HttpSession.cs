using System;
using System.Security.Cryptography;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Une session HTTP, retrouvée par son identifiant (cookie SESSION_ID) ou par son éprouvé.
    /// </summary>
    public class HttpSession : IDisposable
    {
        /// <summary>
        /// Identifiant aléatoire de la session, valeur du cookie SESSION_ID.
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// Éprouvé par les clés partagées, ou null.
        /// </summary>
        public string EpId { get; }

        public HttpSession(string epId = null)
        {
            byte[] id = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(id);
            ID = BitConverter.ToString(id).Replace("-", "").ToLowerInvariant();
            EpId = epId;
        }

        /// <summary>
        /// Libère les ressources de la session quand elle est détruite.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
