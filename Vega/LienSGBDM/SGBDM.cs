using IOLicence;
using NetworkLayer.Comm;
using RepClient;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using TemplateObjet;

namespace LienSGBDM
{
    /// <summary>
    /// Les liens du poste : le réplicateur et la réserve de connexions SQL
    /// </summary>
    public static class SGBDM
    {
        public static RepStream Replicateur { get; } = new RepStream();

        public static Rights CurrentRights()
        {
            return Replicateur.CurrentRights;
        }

        /// <summary>
        /// Envoie des instructions au réplicateur, dans la transaction nommée s'il y en a une
        /// </summary>
        public static RepMessage SendToReplicateur(ProgressTraitment Traitment, string TransactionName, Instructions Instructions, RepPriorities Priorities, JobTypes JobTypes, string[] No_Magasins = null, bool Differee = false)
        {
            return Replicateur.Send(Traitment, new VNWPacket { Command = "INSTRUCTIONS", Argument = TransactionName ?? "", Datas = Instructions.ToXml() });
        }
    }
}
