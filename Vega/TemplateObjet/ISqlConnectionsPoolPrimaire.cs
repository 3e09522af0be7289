/*
 * Declares what a pool of SQL connections offers: getting a connection while reporting to a
 * ProgressTraitment, with or without a timeout, releasing or closing one connection, closing all
 * of them, and reading the progress and reason of an exclusive lock.
 */
using System.Data;
using RepCommon;

namespace TemplateObjet
{
    /// <summary>
    /// Ce qu'offre toute réserve de connexions SQL
    /// </summary>
    public interface ISqlConnectionsPoolPrimaire
    {
        IDbConnection GetConnection(ProgressTraitment ConnectTraitment);
        IDbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut);
        void Delock(IDbConnection Connection);
        void Close(IDbConnection SqlConnection);
        void CloseConnections(ProgressTraitment closeTraitment);
        int ExclusiveLockProgress { get; }
        SqlMaintenanceOperation ExclusiveLockReason { get; }
    }
}
