using System;
using System.IO;
using RepClient;
using RepClient.Api;
using RepGestionBase.Replication;

namespace RepGestionBase
{
    public abstract partial class ContexteMetier
    {
        /// <summary>
        /// L'adresse de l'interface web du réplicateur
        /// </summary>
        protected Uri _WebAPI;

        public abstract ApiClientsManager APIs { get; }

        public virtual NoReturns SendToReplicateur(RepJob Job)
        {
            return SendToReplicateur(Job.Instructions, Job.Priorities, Job.JobTypes, Job.No_Magasins, Job.Differee);
        }

        public abstract void EnqueueWork(RepQueuedWork Work, DateTime executionDate = default(DateTime));

        /// <summary>
        /// Dépose un fichier chez le réplicateur ; rend son nom là-bas
        /// </summary>
        public abstract string SendFilesToReplicateur(string filename, string filename_to = null);

        public abstract string SendFilesToReplicateur(Stream data, string filename_to = null);

        /// <summary>
        /// Un contexte dont les lectures gardent une seule connexion jusqu'à UnLock
        /// </summary>
        public abstract ContexteMetier LockContexteMetier();

        public abstract void UnLock();
    }
}
