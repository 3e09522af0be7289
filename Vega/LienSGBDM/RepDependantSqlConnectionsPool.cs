/*
 * Connection pool that refuses to hand out SQL connections while the replicator exists but its
 * link lacks the connected flag.
 */
using logger;
using RepGestionSQL;
using System.Data;
using TemplateObjet;

namespace LienSGBDM
{
	public class RepDependantSqlConnectionsPool : SqlConnectionsPool
	{
		public override IDbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut, bool EmergencyAccepted)
		{
			// A null replicator makes this test null rather than false, so the pool is used as
			// usual.
			if (SGBDM.Replicateur?.LinkState.HasFlag(NetworkLayer.VNWClientLinkState.NLLE_Connecte)==false) {
				throw new CancelException(true);
			}

			return base.GetConnection(ConnectTraitment, TimeOut, EmergencyAccepted);
		}
	}
}
