using System.Threading;
using RepCommon;

namespace RepGestionSQL
{
    /// <summary>
    /// Contexte d'un accès exclusif à la base, détenu par le fil qui l'a obtenu
    /// </summary>
    public class SqlAccessLockContext
    {
        public Thread LockingThread { get; } = Thread.CurrentThread;
        public SqlMaintenanceOperation LockReason { get; }
        public string Explain { get; }
        public int LockProgress { get; set; }

        public SqlAccessLockContext(SqlMaintenanceOperation reason, string explain)
        {
            LockReason = reason;
            Explain = explain;
        }
    }
}
