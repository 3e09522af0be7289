/*
 * The replicator's own context runs instructions itself: each SendToReplicateur builds an
 * Operation and executes it against this context. Transaction takes one connection from the base
 * pool, starts a SQL transaction on it and points Pool at that connection, so reads through Pool
 * run inside it. Nested Transaction calls only raise Cpt; Commit and RollBack go back to the base
 * pool through EndTransaction. Dispose rolls back any open transaction, then gives back the
 * connection taken on first use.
 */
using System;
using System.Data;
using IOLicence;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// Le contexte métier du réplicateur : il exécute lui-même les instructions sur la base
    /// </summary>
    public partial class ContexteReplicateur : ContexteMetier
    {
        /// <summary>
        /// Keeps the original pool while Pool points at the transaction connection.
        /// </summary>
        private readonly ISqlConnectionsPool _BasePool;
        private ContexteTransaction _ContexteTransaction;
        private IDbConnection _TransactionConnection;
        private IDbTransaction _SqlTransaction;

        /// <summary>
        /// Fixed values: empty parameters and rights, no store or till code, NUR as the replicator
        /// number, and the master flag set.
        /// </summary>
        public ContexteReplicateur(ProgressTraitment ProgressTraitment, ISqlConnectionsPool Pool, IOLicence.IOLicence Licence, int NUR)
            : base(ProgressTraitment, Pool, new ParamsValues(), new Rights(), false, "", "", Licence, NUR.ToString(), true, false, NUR, false, "", false)
        {
            _BasePool = Pool;
        }

        public override bool IsTransaction => _ContexteTransaction != null;

        public override NoReturns SendToReplicateur(Instructions Instructions, RepPriorities RepPriorities = RepPriorities.Standard, JobTypes JobTypes = JobTypes.PlusRapide, string[] No_Magasins = null, bool Differee = false)
        {
            Operation operation = new Operation { Priority = RepPriorities };
            operation.Instructions.Add(Instructions);
            NoReturns result = operation.TraitementOperation(this, ProgressTraitment, OperationWay.Execute);
            // Counts sends since the outer transaction opened.
            _Compteur++;
            return result;
        }

        /// <summary>
        /// Ouvre (ou imbrique) une transaction SQL : les envois suivants s'y exécutent jusqu'au Commit
        /// </summary>
        public override ContexteTransaction Transaction(bool Reload = true, bool purgeOld = false)
        {
            // Only the outer call opens; two Transaction calls give Cpt 2, the first Commit
            // returns an empty result with Cpt 1, and the second commits.
            if (_ContexteTransaction == null)
            {
                _TransactionConnection = _BasePool.GetConnection(ProgressTraitment);
                _SqlTransaction = _TransactionConnection.BeginTransaction();
                _ContexteTransaction = new ContexteTransaction { TransactionName = Guid.NewGuid().ToString() };
                Pool = new SqlDirectConnection(_BasePool, _TransactionConnection);
                _Compteur = 0;
            }
            _ContexteTransaction.Cpt++;
            return _ContexteTransaction;
        }

        public override NoReturns Commit()
        {
            if (_ContexteTransaction == null)
                throw new logger.UEG_Exception(16777375);
            if (--_ContexteTransaction.Cpt > 0)
                return new NoReturns();
            // Saved because EndTransaction clears the field; the events fire after cleanup, so
            // handlers see IsTransaction false and the base pool.
            ContexteTransaction transaction = _ContexteTransaction;
            _SqlTransaction.Commit();
            EndTransaction();
            ContextEventCommitArgs args = new ContextEventCommitArgs(new NoReturns());
            transaction.OnEvReload(args);
            transaction.OnEvCloture(args);
            return args.Retour;
        }

        public override void RollBack()
        {
            if (_ContexteTransaction == null)
                return;
            // Discards the whole transaction whatever Cpt is, so an inner RollBack also ends the
            // outer levels.
            _SqlTransaction.Rollback();
            EndTransaction();
        }

        private void EndTransaction()
        {
            // The connection goes back to the base pool before the fields are cleared.
            _BasePool.Delock(_TransactionConnection);
            Pool = _BasePool;
            _ContexteTransaction = null;
            _SqlTransaction = null;
            _TransactionConnection = null;
        }

        public override ContexteMetier GetNewConnexion()
        {
            // A daemon context is rebuilt from its daemon; otherwise the base pool, licence and
            // NUR are reused, each time with a new ProgressTraitment built on the current log.
            return Daemon != null ? new ContexteReplicateur(Daemon, new ProgressTraitment(Logs)) : new ContexteReplicateur(new ProgressTraitment(Logs), _BasePool, IOLicence, NUR);
        }

        public override void Dispose()
        {
            // Rolls back first, so an unfinished transaction is never committed on dispose.
            RollBack();
            ReleaseSqlConnection();
        }
    }
}
