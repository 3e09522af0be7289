/*
 * Implements the replicator-side client operations of the business context. Deferred work is
 * refused, and files that are sent are written into an uploads folder under the temporary path.
 * LockContexteMetier and UnLock work as a pair: the connection taken from the pool is stored in
 * the new context, and that context's UnLock returns it to the same pool.
 */
using System;
using System.Data;
using System.IO;
using RepClient;
using RepClient.Api;
using RepGestionSQL;

namespace RepGestionBase
{
    public partial class ContexteReplicateur
    {
        /// <summary>
        /// Set only on a context returned by LockContexteMetier. It is null otherwise, so UnLock
        /// does nothing.
        /// </summary>
        private IDbConnection _LockConnection;
        private ISqlConnectionsPool _LockOwner;

        public override ApiClientsManager APIs { get; } = new ApiClientsManager();

        public override void EnqueueWork(RepQueuedWork Work, DateTime executionDate = default(DateTime))
        {
            throw new NotSupportedException(LoadResources.LoadPack.Translate("Le réplicateur n'a pas de file de travaux différés"));
        }

        /// <summary>
        /// Le fichier rejoint ceux que déposent les postes ; rend son nom
        /// </summary>
        public override string SendFilesToReplicateur(string filename, string filename_to = null)
        {
            using (Stream data = File.OpenRead(filename))
                return SendFilesToReplicateur(data, filename_to ?? Path.GetFileName(filename));
        }

        public override string SendFilesToReplicateur(Stream data, string filename_to = null)
        {
            // Only the last path segment of the requested name is kept. When no name is given, a
            // new GUID is used.
            string name = Path.GetFileName(filename_to ?? Guid.NewGuid().ToString());
            // When there is no Daemon, the system temporary directory is used.
            string folder = Path.Combine(Daemon?.Config.TmpPath ?? Path.GetTempPath(), "uploads");
            Directory.CreateDirectory(folder);
            // File.Create overwrites an existing file that has the same name.
            using (Stream fd = File.Create(Path.Combine(folder, name)))
                data.CopyTo(fd);
            return name;
        }

        public override ContexteMetier LockContexteMetier()
        {
            IDbConnection connection = _BasePool.GetConnection(ProgressTraitment);
            return new ContexteReplicateur(ProgressTraitment, new SqlDirectConnection(_BasePool, connection), IOLicence, NUR) { _LockConnection = connection, _LockOwner = _BasePool };
        }

        public override void UnLock()
        {
            if (_LockConnection != null)
                _LockOwner.Delock(_LockConnection);
            // Clearing the field makes a second UnLock do nothing.
            _LockConnection = null;
        }
    }
}
