/*
 * The abstract business context holds the connection pool, user parameters, licence and identity
 * values set once by the constructor. Reads go straight to the database through Pool, while writes
 * go through the abstract SendToReplicateur and transaction members that subclasses implement. The
 * SQLReader with a callback loads every row before calling back, and the typed readers are built
 * on it. UseLog pushes a nested log that Logs returns until its handle is disposed, so UseLog
 * blocks must end in reverse order. OnConnection copies the context so that its reads use one
 * given connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using logger;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// Carries the return codes of a commit; IsChanged is true only for a non-null list with at
    /// least one entry, and IsTableChanged is the same value.
    /// </summary>
    public class ContextEventCommitArgs : EventArgs
    {
        public NoReturns Retour { get; }
        public bool IsChanged => Retour != null && Retour.Count > 0;
        public bool IsTableChanged => IsChanged;

        public ContextEventCommitArgs(NoReturns retour)
        {
            Retour = retour;
        }
    }

    /// <summary>
    /// Une transaction ouverte sur le réplicateur
    /// </summary>
    public class ContexteTransaction
    {
        /// <summary>
        /// Nesting depth: ContexteReplicateur adds one on each Transaction call and commits only
        /// when Commit brings it back to zero.
        /// </summary>
        public int Cpt { get; set; }
        public string TransactionName { get; set; }
        /// <summary>
        /// Raised only through OnEvCloture and OnEvReload; ContexteReplicateur raises reload first,
        /// then cloture, with the same arguments.
        /// </summary>
        public event EventHandler<ContextEventCommitArgs> EvCloture;
        public event EventHandler<ContextEventCommitArgs> EvReload;

        public void OnEvCloture(ContextEventCommitArgs a)
        {
            EvCloture?.Invoke(this, a);
        }

        public void OnEvReload(ContextEventCommitArgs a)
        {
            EvReload?.Invoke(this, a);
        }
    }

    /// <summary>
    /// Le contexte métier : la base (lue directement), le réplicateur (qui écrit), l'utilisateur et le journal
    /// </summary>
    public abstract partial class ContexteMetier : IDisposable
    {
        /// <summary>
        /// Nested logs pushed by UseLog; while it is empty, Logs falls back to
        /// ProgressTraitment.Logs.
        /// </summary>
        private readonly Stack<ULog> _Logs = new Stack<ULog>();
        /// <summary>
        /// ContexteReplicateur adds one per send and resets it to zero when an outer transaction
        /// opens.
        /// </summary>
        protected int _Compteur;

        public ProgressTraitment ProgressTraitment { get; }
        public ISqlConnectionsPool Pool { get; protected set; }
        public IParamsValues UserParams { get; }
        public IOLicence.Rights Rights { get; }
        public bool TestingMode { get; }
        public string NoMagasin { get; }
        public string CodeCaisse { get; }
        public IOLicence.IOLicence IOLicence { get; }
        public string NoReplicateur { get; }
        public bool IsTLR { get; }
        public bool CloseSurface { get; }
        public int NUR { get; }
        public bool IsolatedMode { get; }
        public string MacHash { get; }
        public bool ModeEcoleCaisse { get; }

        public ULog Logs => _Logs.Count > 0 ? _Logs.Peek() : ProgressTraitment.Logs;

        protected ContexteMetier(ProgressTraitment ProgressTraitment, ISqlConnectionsPool Pool, IParamsValues UserParams, IOLicence.Rights Rights, bool TestingMode, string NoMagasin, string CodeCaisse, IOLicence.IOLicence Licence, string NoReplicateur, bool IsMasterRep, bool CloseSurface, int NUR, bool IsolatedMode, string MacHash, bool ModeEcoleCaisse)
        {
            // A null argument is replaced here, so later code reads ProgressTraitment without a
            // null check.
            this.ProgressTraitment = ProgressTraitment ?? new ProgressTraitment();
            this.Pool = Pool;
            this.UserParams = UserParams;
            this.Rights = Rights;
            this.TestingMode = TestingMode;
            this.NoMagasin = NoMagasin;
            this.CodeCaisse = CodeCaisse;
            IOLicence = Licence;
            this.NoReplicateur = NoReplicateur;
            // IsTLR takes the IsMasterRep argument.
            IsTLR = IsMasterRep;
            this.CloseSurface = CloseSurface;
            this.NUR = NUR;
            this.IsolatedMode = IsolatedMode;
            this.MacHash = MacHash;
            this.ModeEcoleCaisse = ModeEcoleCaisse;
        }

        /// <summary>
        /// Le même contexte, dont les lectures passent par une connexion donnée (celle d'une opération en cours)
        /// </summary>
        internal ContexteMetier OnConnection(IDbConnection Connection)
        {
            // A shallow copy: only Pool is replaced, so the original keeps its pool, but both
            // share the same _Logs stack, UserParams and licence objects.
            ContexteMetier copy = (ContexteMetier)MemberwiseClone();
            copy.Pool = new SqlDirectConnection(Pool, Connection);
            return copy;
        }

        /// <summary>
        /// Journalise sous le nom donné jusqu'à la fin du bloc using
        /// </summary>
        public IDisposable UseLog(string LogName, bool Propagate = false, bool Save = false)
        {
            // The new log is a child of the current innermost one; Propagate is OR'ed onto it, so
            // a true value already set is kept.
            _Logs.Push(Logs.CreateLogOperation(LogName));
            Logs.Propagate |= Propagate;
            return new EndLog(this);
        }

        private sealed class EndLog : IDisposable
        {
            private readonly ContexteMetier _Contexte;

            public EndLog(ContexteMetier contexte)
            {
                _Contexte = contexte;
            }

            public void Dispose()
            {
                // Pops whatever log is on top, so handles must be disposed in the order opposite
                // to UseLog; disposing one twice pops two logs.
                _Contexte._Logs.Pop();
            }
        }

        #region Lectures SQL
        /// <summary>
        /// Appelle PerRow pour chaque ligne
        /// </summary>
        public void SQLReader(string Sql, Action<SQLReaderResult> PerRow)
        {
            // Les lignes sont lues d'abord : la connexion est libre pour les requêtes imbriquées
            DataTable rows = new DataTable();
            SQLQuery query = null;
            new SQLDirectReader(Pool, Sql).OnData((reader, result) =>
            {
                query = result.Query;
                // Load consumes the whole result before Execute returns, which frees the
                // connection before any PerRow call runs.
                rows.Load(result.DataReader);
            }).Execute(ProgressTraitment);
            using (DataVega reader = new DataVega(rows.CreateDataReader()))
            {
                // One result object serves every row; PerRow sees the current row through the
                // reader and must not keep it after returning.
                SQLReaderResult row = new SQLReaderResult(query, reader);
                while (reader.Read())
                    PerRow(row);
            }
        }

        /// <summary>
        /// La première colonne de la première ligne (les entiers en long), null sans ligne
        /// </summary>
        public object SQLReader(string Sql)
        {
            object value = SQLDirectReader.Scalar(ProgressTraitment, Pool, Sql);
            // For example, an int 5 becomes 5L and a short 3 becomes 3L; DBNull and a missing row
            // both give null, and other types pass through unchanged.
            return value is int || value is short ? Convert.ToInt64(value) : value is DBNull ? null : value;
        }

        /// <summary>
        /// Appelle PerRow avec la première colonne de chaque ligne
        /// </summary>
        public void SQLReader<T>(string Sql, Action<T> PerRow)
        {
            // The conversion uses the invariant culture, so a text column holding "1.5" gives 1.5
            // for decimal whatever the user's culture.
            SQLReader(Sql, result => PerRow((T)Convert.ChangeType(result.DataReader.GetValue(0), typeof(T), CultureInfo.InvariantCulture)));
        }

        public List<long> SQLReaderInt64(List<long> Target, string Sql)
        {
            // Appends to the caller's list and returns that same list, so several calls can
            // collect into one list.
            SQLReader(Sql, result => Target.Add(result.DataReader.GetInt64(0)));
            return Target;
        }
        #endregion

        #region Réplicateur
        /// <summary>
        /// Defaults to standard priority and the PlusRapide job type, with no store list and no
        /// deferral.
        /// </summary>
        public abstract NoReturns SendToReplicateur(Instructions Instructions, RepPriorities RepPriorities = RepPriorities.Standard, JobTypes JobTypes = JobTypes.PlusRapide, string[] No_Magasins = null, bool Differee = false);

        public NoReturns SendToReplicateur(Instruction Instruction, RepPriorities RepPriorities, JobTypes JobTypes)
        {
            // Wraps the single instruction in a one-element Instructions.
            return SendToReplicateur(new Instructions { Instruction }, RepPriorities, JobTypes);
        }

        public abstract bool IsTransaction { get; }
        public abstract ContexteTransaction Transaction(bool Reload = true, bool purgeOld = false);
        public abstract NoReturns Commit();
        public abstract void RollBack();
        public abstract ContexteMetier GetNewConnexion();
        #endregion

        /// <summary>
        /// Nothing to release here; subclasses override it.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
