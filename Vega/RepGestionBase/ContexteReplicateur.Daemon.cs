using System.IO;
using logger;
using TemplateObjet;

namespace RepGestionBase
{
    public partial class ContexteReplicateur
    {
        /// <summary>
        /// Le réplicateur qui porte ce contexte
        /// </summary>
        public ReplicationDaemon Daemon { get; }

        public ContexteReplicateur(ReplicationDaemon Daemon, ProgressTraitment ProgressTraitment)
            : this(ProgressTraitment, Daemon.Pool, Daemon.Licence, Daemon.Config.NUR)
        {
            this.Daemon = Daemon;
        }

        private System.Data.IDbConnection _SqlConnection;

        /// <summary>
        /// Une connexion à la base, prise à la première demande et rendue à la fin du contexte
        /// </summary>
        public System.Data.IDbConnection SqlConnection => _SqlConnection ?? (_SqlConnection = Pool.GetConnection(ProgressTraitment));

        /// <summary>
        /// Un nouveau fichier temporaire du réplicateur
        /// </summary>
        public string GetTempFilename()
        {
            Directory.CreateDirectory(Daemon.Config.TmpPath);
            return Path.Combine(Daemon.Config.TmpPath, System.Guid.NewGuid().ToString("N") + ".tmp");
        }

        private void ReleaseSqlConnection()
        {
            if (_SqlConnection != null)
                Pool.Delock(_SqlConnection);
            _SqlConnection = null;
        }
    }
}
