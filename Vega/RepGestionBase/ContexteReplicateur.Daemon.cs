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
    }
}
