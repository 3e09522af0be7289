using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PlugIns;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// Le planificateur du réplicateur : les tâches configurées (table cron_tache) des modules que la licence
    /// accorde sont lancées quand elles sont dues ; chaque passage est gardé (table cron_historique)
    /// </summary>
    public class CronScheduler
    {
        private readonly ReplicationDaemon _Daemon;
        private Timer _Timer;
        private readonly object _Passage = new object();

        public CronScheduler(ReplicationDaemon Daemon)
        {
            _Daemon = Daemon;
        }

        /// <summary>
        /// Les tâches offertes par les modules chargés et accordés
        /// </summary>
        public IEnumerable<PluginCronTache> Catalogue => PluginManager.DefaultManager.Entries<PluginCronTache>(_Daemon.Licence);

        /// <summary>
        /// The first pass comes after one full CronSeconds interval, not at start.
        /// </summary>
        public void Start()
        {
            // Un passage à la fois : un rappel qui tombe pendant le passage précédent est sauté
            _Timer = new Timer(state => { if (Monitor.TryEnter(_Passage)) try { RunDue(); } finally { Monitor.Exit(_Passage); } }, null, TimeSpan.FromSeconds(_Daemon.Config.CronSeconds), TimeSpan.FromSeconds(_Daemon.Config.CronSeconds));
        }

        public void Stop()
        {
            _Timer?.Dispose();
        }

        /// <summary>
        /// Lance les tâches dues ; rend le nombre de tâches lancées
        /// </summary>
        public int RunDue()
        {
            // The tache column must hold the task type's full name. ToDictionary throws if two
            // granted entries share the same type name.
            Dictionary<string, PluginCronTache> catalogue = Catalogue.ToDictionary(c => c.TaskType.FullName);
            ProgressTraitment traitment = new ProgressTraitment(_Daemon.Logs);
            // All due rows are read into memory before any task runs, so no reader is open on the
            // pool while tasks execute.
            List<object[]> due = new List<object[]>();
            new SQLDirectReader(_Daemon.Pool, "SELECT no_cron_tache, tache, args_xml, no_profil FROM cron_tache WHERE actif AND prochaine <= now() ORDER BY prochaine").OnData((reader, result) =>
            {
                while (result.DataReader.Read())
                    due.Add(new object[] { result.DataReader.GetString(0), result.DataReader.GetString(1), result.DataReader.GetString(2), result.DataReader.GetString(3) });
            }).Execute(traitment);
            int launched = 0;
            foreach (object[] row in due)
            {
                // A task whose type no loaded, granted module offers is skipped. Its next date is
                // not moved, so it is picked up again on every pass.
                if (!catalogue.TryGetValue((string)row[1], out PluginCronTache entry))
                    continue;
                CronTache task = (CronTache)Activator.CreateInstance(entry.TaskType);
                task.LoadArgs((string)row[2]);
                task.NoProfil = (string)row[3];
                CronTache.CronTacheRunOutArgs result;
                using (ContexteReplicateur contexte = _Daemon.NewContexte(_Daemon.Logs.CreateLogOperation(entry.Title)))
                    result = task.Execute(contexte);
                // The next due time counts from the end of the run, not from the previous due
                // time. The history row and the new due time are written together, after the task
                // returns.
                new SQLDirectReader(_Daemon.Pool, TypeQuery.NonQuery, string.Format(
                    "INSERT INTO cron_historique (no_cron_tache, iserror, message) VALUES ({0}, {1}, '{2}'); UPDATE cron_tache SET prochaine = now() + intervalle_minutes * interval '1 minute' WHERE no_cron_tache = {0}",
                    row[0], result.IsError, StringSQL.AddSlash(result.Message))).Execute(traitment);
                // The count includes tasks whose result is an error.
                launched++;
            }
            return launched;
        }
    }
}
