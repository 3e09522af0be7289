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

        /// <summary>
        /// La réserve de connexions à la base (VEGA_DB, comme le réplicateur), ouverte tant que le lien au réplicateur l'est
        /// </summary>
        public static RepDependantSqlConnectionsPool ListeConnexions { get; } = new RepDependantSqlConnectionsPool
        {
            DbURL = new NetworkLayer.Utilitaires.VNWURL(System.Environment.GetEnvironmentVariable("VEGA_DB") ?? "pgsql://vega:vega@127.0.0.1:5432/vega")
        };

        public static RepMessage SendToReplicateur(ProgressTraitment Traitment, RepPriorities Priorities, Instructions Instructions)
        {
            return SendToReplicateur(Traitment, null, Instructions, Priorities, JobTypes.PlusRapide);
        }

        public static RepMessage SendToReplicateur(ProgressTraitment Traitment, RepPriorities Priorities, Instruction Instruction)
        {
            return SendToReplicateur(Traitment, Priorities, new Instructions { Instruction });
        }

        public static RepMessage SendToReplicateur(ProgressTraitment Traitment, RepJob Job)
        {
            return SendToReplicateur(Traitment, Job.NomDeTransation, Job.Instructions, Job.Priorities, Job.JobTypes, Job.No_Magasins, Job.Differee);
        }

        /// <summary>
        /// Fait Work en tâche de fond avec un contexte du poste, puis OnSuccess ou OnError (true : erreur traitée)
        /// </summary>
        public static void Action(System.Windows.Forms.Form Owner, System.Action<ContexteFrontEnd> Work, System.Action<DesignProgress.Traitment> OnSuccess, System.Func<DesignProgress.Traitment, System.Exception, bool> OnError, string Title)
        {
            DesignProgress.Traitment traitment = new DesignProgress.Traitment { Title = Title };
            traitment.TraitmentProc += (Source, Stats) => Work(new ContexteFrontEnd(Source));
            traitment.TraitmentComplete += (DesignProgress.Traitment Source, System.Exception Error, ref bool ExceptionHandled) =>
            {
                if (Error == null)
                    OnSuccess?.Invoke(Source);
                else
                    ExceptionHandled = OnError != null && OnError(Source, Error);
            };
            traitment.BeginExecute(Owner);
        }
    }
}
