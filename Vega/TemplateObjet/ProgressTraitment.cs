/*
 * Models a task that can be cancelled and can nest inside a parent task, with step progress,
 * accumulated SQL statistics and context data. Execute with a parent registers the child for the
 * length of the run, so Cancel on the parent reaches it. Cancel sets a flag and passes it down the
 * tree; the work itself observes the flag through CancelCheck, which throws CancelException.
 * CancelableEnterMonitor waits for a lock while making the same checks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using logger;

namespace TemplateObjet
{
    /// <summary>
    /// Annulation d'un traitement par l'utilisateur ou par le système
    /// </summary>
    public class CancelException : Exception
    {
        /// <summary>
        /// True when the cancel came from a system abort rather than the user; the parameterless
        /// constructor gives false.
        /// </summary>
        public bool SystemAbort { get; }

        public CancelException() : this(false)
        {
        }

        public CancelException(bool systemAbort) : base("Opération annulée")
        {
            SystemAbort = systemAbort;
        }
    }

    /// <summary>
    /// Étapes et compteurs d'avancement d'un traitement
    /// </summary>
    public class ProgressStats
    {
        /// <summary>
        /// Stays -1 until ChangeToStep is first called, meaning no step is current yet.
        /// </summary>
        public int CurrentStepIndex { get; private set; } = -1;
        public int CurrentNbToDo { get; private set; }
        public int CurrentNbMade { get; set; }

        public void ChangeToStep(int stepIndex, int nbToDo)
        {
            CurrentStepIndex = stepIndex;
            CurrentNbToDo = nbToDo;
            // Resetting the done count lets each step report its own progress: step 2 with 40
            // items to do starts at 0 of 40.
            CurrentNbMade = 0;
        }

        private readonly List<ProgressStep> _Steps = new List<ProgressStep>();

        /// <summary>
        /// Levé quand l'affichage de l'avancement doit être rafraîchi
        /// </summary>
        public event EventHandler Invalidated;

        public void AddStep(ProgressStep Step)
        {
            lock (_Steps)
                _Steps.Add(Step);
        }

        public ProgressStep this[int Index]
        {
            get
            {
                lock (_Steps)
                    return _Steps[Index];
            }
        }

        public void Invalidate()
        {
            Invalidated?.Invoke(this, EventArgs.Empty);
        }

        public void ClearSteps()
        {
            lock (_Steps)
                _Steps.Clear();
        }
    }

    /// <summary>
    /// Traitement annulable, imbriqué dans un traitement parent, avec son journal, son avancement et ses données de contexte
    /// </summary>
    public class ProgressTraitment
    {
        private readonly List<ProgressTraitment> _Childs = new List<ProgressTraitment>();
        /// <summary>
        /// Marked volatile so that a Cancel made on another thread is seen by a worker that polls
        /// CancelCheck without taking a lock.
        /// </summary>
        private volatile bool _Canceled;

        public ULog Logs { get; }
        public ProgressStats Stats { get; } = new ProgressStats();
        public object ContextData { get; set; }
        public object ContextReturnData { get; set; }

        /// <summary>
        /// Les données de contexte données en tableau (Execute, BeginExecute) et celles rendues
        /// </summary>
        public object[] ContextDatas => ContextData as object[];
        public object[] ContextReturnDatas => ContextReturnData as object[];

        public int StatsSQLQueries { get; private set; }
        public double StatsSQLTimeToExecute { get; private set; }
        public double StatsSQLEllapsedTime { get; private set; }

        public bool Canceled => _Canceled;

        public ProgressTraitment() : this((ULog)null)
        {
        }

        public ProgressTraitment(ULog logs)
        {
            Logs = logs ?? ULog.ThreadLog;
        }

        public virtual void Execute(ProgressTraitment parent, params object[] datas)
        {
            if (parent == null)
            {
                Execute(datas);
                return;
            }

            // Registering before the run means a parent that is already cancelled cancels the
            // child at once, through Register. The finally block unregisters the child even when
            // Execute throws, so the parent's list does not keep finished children.
            parent.Register(this);
            try
            {
                Execute(datas);
            }
            finally
            {
                parent.Unregister(this);
            }
        }

        public virtual void Execute(params object[] datas)
        {
            // An empty array leaves any ContextData set earlier unchanged.
            if (datas.Length != 0)
                ContextData = datas;
        }

        public void Register(ProgressTraitment child)
        {
            lock (_Childs)
                _Childs.Add(child);
            // The flag is checked after the child is added, so a child that joins an already
            // cancelled parent is cancelled too.
            if (_Canceled)
                child.Cancel();
        }

        public void Unregister(ProgressTraitment child)
        {
            lock (_Childs)
                _Childs.Remove(child);
        }

        /// <summary>
        /// Demande l'annulation du traitement et de ses traitements enfants
        /// </summary>
        public void Cancel()
        {
            _Canceled = true;
            OnCancel();
            ProgressTraitment[] childs;
            // Children are cancelled from a copy taken under the lock. This lets children register
            // or unregister while the cascade runs, and the lock is not held while their OnCancel
            // overrides run.
            lock (_Childs)
                childs = _Childs.ToArray();
            foreach (ProgressTraitment child in childs)
                child.Cancel();
        }

        protected virtual void OnCancel()
        {
        }

        public void CancelCheck()
        {
            if (_Canceled)
                throw new CancelException();
        }

        /// <summary>
        /// Entre dans le moniteur en restant annulable ; -1 = sans limite, false si le délai est dépassé
        /// </summary>
        public bool CancelableEnterMonitor(object syncObj, int timeoutMs)
        {
            DateTime start = DateTime.UtcNow;
            while (true)
            {
                CancelCheck();
                int wait = 100;
                // A negative timeout skips this block, so the loop waits in 100 ms slices until
                // the lock is taken or CancelCheck throws.
                if (timeoutMs >= 0)
                {
                    // The remaining time is recomputed on every loop. For a 250 ms timeout the
                    // waits are 100 ms, 100 ms and then about 50 ms, with a cancel check before
                    // each one.
                    int left = timeoutMs - (int)(DateTime.UtcNow - start).TotalMilliseconds;
                    if (left <= 0)
                        return Monitor.TryEnter(syncObj);
                    wait = Math.Min(wait, left);
                }
                if (Monitor.TryEnter(syncObj, wait))
                    return true;
            }
        }

        public void RecordSQLStats(int nbQueries, double execMs, double elapsedMs)
        {
            // Stats serves as the lock so that concurrent workers add their totals without losing
            // updates.
            lock (Stats)
            {
                StatsSQLQueries += nbQueries;
                StatsSQLTimeToExecute += execMs;
                StatsSQLEllapsedTime += elapsedMs;
            }
        }
    }
}
