/*
 * Hands out pooled database connections for a single server URL to calling threads. Idle links are
 * re-checked before reuse, new ones are opened up to a cap, and callers wait in a retry loop when
 * none is free. After the pool is reset by CloseConnections, the first link it opens runs a
 * startup sequence: server version check, PrepareOriginalSqlConnection, reading BDDNUR from the
 * InternalDatas table, a schema load, then OriginalSqlConnection. Exclusive access contexts are
 * kept on a stack, and while another thread owns the top one, GetConnection keeps waiting on an
 * AutoResetEvent that Delock and ReleaseExclusiveAccess set. Callers must hand each connection
 * back through Delock or Close, and the InternalDatas key/value rows are read and written under a
 * separate lock.
 */
using LoadResources;
using logger;
using NetworkLayer.Utilitaires;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using System.Threading;
using TemplateObjet;
using RepCommon;

namespace RepGestionSQL
{
    /// <summary>
    /// Lock nesting as used below: _PoolAccessSyncObj is entered before _LOCKING_CONTEXTS and
    /// before the _ConnectionsAll list lock, and Delock takes only _ConnectionsAll, so a thread can
    /// return a connection while another thread is waiting inside GetConnection.
    /// </summary>
    public class SqlConnectionsPool : ISqlConnectionsPool, ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Written only from the OriginalSqlConnection event arguments after the startup sequence,
        /// and reset to false by CloseConnections.
        /// </summary>
        private bool _SGBDM_Can_Be_updated = false;
        /// <summary>
        /// Filled by the startup sequence in AssureConnectionIsOK and only for PostgreSQL; for
        /// other base types, or when parsing the server version fails, they end up null.
        /// </summary>
        private System.Version _Version_Actuelle, _Version_A_Avoir;
        /// <summary>
        /// Permet de savoir si le SGBDM peut être mis à jour
        /// </summary>
        public bool Is_SGBDM_Updatable { get { return _SGBDM_Can_Be_updated; } }
        /// <summary>
        /// True unless the startup check found the recommended version above the running one, or an
        /// OriginalSqlConnection handler set SGBDM_ConsideredUpdate to false.
        /// </summary>
        public bool Is_SGBDM_Updated { get { return _SGBDM_Ideal_Update; } }
        public System.Version Version_Actuelle { get { return _Version_Actuelle; } }
        public System.Version Version_A_Avoir { get { return _Version_A_Avoir; } }
        /// <summary>
        /// Starts true and goes false only when the startup check finds an older server;
        /// CloseConnections and SignalNoSGBDMUpdateWanted set it back to true.
        /// </summary>
        private bool _SGBDM_Ideal_Update = true;
        /// <summary>
        /// Upper bound on _ConnectionsAll.Count used by _FindAvailableConnection; 0 removes the
        /// bound, and the default of 1 makes every caller share a single physical link.
        /// </summary>
        private int _MaxConcurrentConnect = 1;
        /// <summary>
        /// Age in seconds, measured from ConnectionDate, after which an idle link is pinged before
        /// reuse; ConnectionDate is only stamped when a link is (re)opened, so once a link is older
        /// than this, every reuse pings it.
        /// </summary>
        private int _TimeBeforeChecking = 5;
        /// <summary>
        /// Longest single wait, in milliseconds, between retries in GetConnection and
        /// ObtainExclusiveAccess, so cancellation and the overall deadline are rechecked at least
        /// this often.
        /// </summary>
        private int _SeekCancelTimeOut = 500;
        /// <summary>
        /// Set by CloseConnections and cleared once a non-emergency link completes the startup
        /// sequence; while true, the next link that gets opened runs that sequence.
        /// </summary>
        private bool _DoOriginalConnection = false;

        /// <summary>
        /// Replaced by the DbURL setter, which stores an empty VNWURL instead of null;
        /// GetConnection refuses to work while Host is empty.
        /// </summary>
        private VNWURL _dbUrl = new VNWURL();
        public bool Connected { get { return !_DoOriginalConnection; } }

        public delegate void OriginalSqlConnectionEventHandler(SqlConnectionsPool SqlPool, OriginalSqlConnectionEventArgs Args);

        /// <summary>
        /// Shared by both startup events. Handlers read the connection and flags and may set
        /// CancelConnection, which aborts with CancelException. After OriginalSqlConnection,
        /// EmergencyDone, SGBDM_Can_Be_Updated and SGBDM_ConsideredUpdate are copied back into the
        /// pool.
        /// </summary>
        public class OriginalSqlConnectionEventArgs
        {
            public ProgressTraitment ConnectionTraitment;
            public IDbConnection SqlConnection;
            public bool CancelConnection;

            public bool SGBDM_Can_Be_Updated;

            /// <summary>
            /// Input only: mirrors the EmergencyAccepted argument of GetConnection.
            /// </summary>
            public bool EmergencyAccepted;
            /// <summary>
            /// Output: true marks the link as an emergency one, which Delock closes instead of
            /// queuing and which leaves the startup sequence pending.
            /// </summary>
            public bool EmergencyDone = false;

            /// <summary>
            /// Preset from the version check; a handler's value replaces the pool's
            /// _SGBDM_Ideal_Update.
            /// </summary>
            public bool SGBDM_ConsideredUpdate = true;
        }

        /// <summary>
        /// Raised after BDDNUR and the schema are loaded, on the first link opened since the last
        /// reset.
        /// </summary>
        public event OriginalSqlConnectionEventHandler OriginalSqlConnection;

        /// <summary>
        /// On n'a pas encore de connexion valide donc on ne peux encore réelle faire grand chose. C'est pour qu'il puisse
        /// réaliser les opérations annexes à la connexion
        /// </summary>
        public event OriginalSqlConnectionEventHandler PrepareOriginalSqlConnection;


        /// <summary>
        /// Raised for every link that AssureConnectionIsOK opens or reopens, after any startup
        /// sequence, so handlers can apply per-session setup.
        /// </summary>
        public delegate void NewSqlConnectionEventHandler(SqlConnectionsPool SqlPool, IDbConnection NewConnection);

        public event NewSqlConnectionEventHandler NewSqlConnection;

        /// <summary>
        /// Idle links in FIFO order; each of them is also in _ConnectionsAll and
        /// _DbConnection2SqlConnection.
        /// </summary>
        private Queue<SqlConnection> _ConnectionsAvailable = new Queue<SqlConnection>();
        /// <summary>
        /// Every link opened and not yet closed, in use or idle; its count is what the concurrency
        /// cap and new Ids are based on.
        /// </summary>
        private List<SqlConnection> _ConnectionsAll = new List<SqlConnection>();
        /// <summary>
        /// Maps the provider connection handed to callers back to its wrapper, so Delock, Close and
        /// SetOptimisation can find it.
        /// </summary>
        private Dictionary<IDbConnection, SqlConnection> _DbConnection2SqlConnection = new Dictionary<IDbConnection, SqlConnection>();
        private readonly object _BaseSchemaSyncObject = new object();
        /// <summary>
        /// Starts signalled so the first waiter does not block; Delock, ReleaseExclusiveAccess and
        /// an unsuccessful GetConnection round set it, and each Set wakes one waiter while the
        /// others time out after _SeekCancelTimeOut.
        /// </summary>
        private readonly AutoResetEvent _PoolChangedEvent = new AutoResetEvent(true);
        /// <summary>
        /// Serializes GetConnection, ObtainExclusiveAccess, CloseConnections and the DbURL setter,
        /// so a URL change cannot interleave with a connection being found and opened.
        /// </summary>
        private readonly object _PoolAccessSyncObj = new object();

        /// <summary>
        /// Attention pour empêcher des interversions entre deux bases, on a besoin d'un double verrou
        /// </summary>
        private readonly object _InternalValueSyncObj = new object();

        /// <summary>
        /// Always equal to the top of _LOCKING_CONTEXTS, or null when the stack is empty;
        /// GetConnection reads it to decide whether the calling thread may use the base.
        /// </summary>
        private SqlAccessLockContext _LOCKING_CONTEXT;
        /// <summary>
        /// Nested ObtainExclusiveAccess calls by the owning thread push further contexts, and each
        /// ReleaseExclusiveAccess pops one.
        /// </summary>
        private Stack<SqlAccessLockContext> _LOCKING_CONTEXTS = new Stack<SqlAccessLockContext>();

        /// <summary>
        /// Wraps one provider connection with the pool's bookkeeping. Id is the pool size at
        /// creation, so after closes Ids can repeat: links 0 and 1 open, link 0 closes, the next
        /// new link gets Id 1 again.
        /// </summary>
        internal class SqlConnection
        {
            public readonly int Id;
            public Thread thread;
            public readonly IDbConnection DbConnection;
            public bool InUse = false;

            /// <summary>
            /// Copied from EmergencyDone during the startup sequence; such a link is closed by
            /// Delock instead of returning to the idle queue.
            /// </summary>
            public bool Emergency = false;

            /// <summary>
            /// Session planner settings captured by SauveOptimisation; these initial values equal
            /// PostgreSQL's defaults and are only used if a restore happens before a save.
            /// </summary>
            private int geqo_threshold = 12;
            private int join_collapse_limit = 8;
            private int from_collapse_limit = 8;

            /// <summary>
            /// 2000-01-01 means not opened yet; AssureConnectionIsOK sets it to UtcNow after each
            /// open, and _FindAvailableConnection measures age from it.
            /// </summary>
            public DateTime ConnectionDate = new DateTime(2000, 1, 1);
            public DateTime LastChecked = new DateTime(2000, 1, 1);

            public SqlConnection(int Id, IDbConnection DbConnection)
            {
                this.Id = Id;
                this.DbConnection = DbConnection;
            }

            public override string ToString()
            {
                return string.Format("Connexion SQL : {0}, InUse = {1}", DbConnection.ConnectionString, InUse);
            }

            /// <summary>
            /// Called right after every Open, so RestaureOptimisation returns the link to the
            /// values the server gave this session rather than to any values set later with
            /// SetOptimisation.
            /// </summary>
            internal void SauveOptimisation()
            {
                IDbCommand cmd1 = DbConnection.CreateCommand();
                cmd1.CommandText = $"SHOW geqo_threshold;";
                geqo_threshold = Convert.ToInt32(cmd1.ExecuteScalar());

                cmd1 = DbConnection.CreateCommand();
                cmd1.CommandText = $"SHOW join_collapse_limit;";
                join_collapse_limit = Convert.ToInt32(cmd1.ExecuteScalar());

                cmd1 = DbConnection.CreateCommand();
                cmd1.CommandText = $"SHOW from_collapse_limit;";
                from_collapse_limit = Convert.ToInt32(cmd1.ExecuteScalar());
            }

            /// <summary>
            /// SET applies to the whole session, so the values stay on this pooled link, and apply
            /// to whoever receives it next, until RestaureOptimisation runs or the link is
            /// reopened.
            /// </summary>
            public void SetOptimisation(int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
            {
                IDbCommand cmd1 = DbConnection.CreateCommand();
                cmd1.CommandText = $"SET geqo_threshold = {geqo_threshold}";
                cmd1.ExecuteNonQuery();

                IDbCommand cmd2 = DbConnection.CreateCommand();
                cmd2.CommandText = $"SET join_collapse_limit = {join_collapse_limit}";
                cmd2.ExecuteNonQuery();

                IDbCommand cmd3 = DbConnection.CreateCommand();
                cmd3.CommandText = $"SET from_collapse_limit = {from_collapse_limit}";
                cmd3.ExecuteNonQuery();
            }

            /// <summary>
            /// Writes back the values captured by the last SauveOptimisation with the same three
            /// SET statements.
            /// </summary>
            public void RestaureOptimisation()
            {
                IDbCommand cmd1 = DbConnection.CreateCommand();
                cmd1.CommandText = $"SET geqo_threshold = {geqo_threshold}";
                cmd1.ExecuteNonQuery();

                IDbCommand cmd2 = DbConnection.CreateCommand();
                cmd2.CommandText = $"SET join_collapse_limit = {join_collapse_limit}";
                cmd2.ExecuteNonQuery();

                IDbCommand cmd3 = DbConnection.CreateCommand();
                cmd3.CommandText = $"SET from_collapse_limit = {from_collapse_limit}";
                cmd3.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Set in memory only through _SetBaseUID, and emptied by CloseConnections; the value
        /// "need-download" is what NeedToDownloadFromParent tests for.
        /// </summary>
        private string _BDD_UID = "";

        /// <summary>
        /// Renvoi l'identifiant base UID, c'est une chaîne de caractère unique donné pour chaque
        /// base, qui permet de garantir le fait que la base a été restaurée.
        /// </summary>
        public string BDD_UID { get { return _BDD_UID; } }

        /// <summary>
        /// -2 means not loaded or loading failed; -1 is the default written to InternalDatas when
        /// no BDDNUR row exists.
        /// </summary>
        public int BDD_NUR { get { return _BDD_NUR; } }

        /// <summary>
        /// Cleared when a schema load fails for a reason GetBaseIntegrity blames on the base, or by
        /// SetReloadBaseTag; reset to true by CloseConnections.
        /// </summary>
        public bool IsBaseOkay { get { return _BaseIntegrityCheck; } }

        /// <summary>
        /// Stays at 1999-01-01 until a LAST_BACKUP row is read or written through the InternalDatas
        /// helpers, which refresh it via _AffectCacheValues.
        /// </summary>
        private DateTime _BDD_LAST_BACKUP = new DateTime(1999, 1, 1);

        /// <summary>
        /// Fournit la date de la dernière sauvegarde de la base
        /// </summary>
        public DateTime LastBackup
        {
            get { return _BDD_LAST_BACKUP; }
        }

        /// <summary>
        /// Same rule as the backup date, refreshed from the LAST_RESTORE row.
        /// </summary>
        private DateTime _BDD_LAST_RESTORE = new DateTime(1999, 1, 1);

        /// <summary>
        /// Fournit la dernière fois que nous avons effectué une restauration de la base
        /// </summary>
        public DateTime LastRestore
        {
            get { return _BDD_LAST_RESTORE; }
        }

        /// <summary>
        /// Recomputed from the current URL on every read, so it follows DbURL changes.
        /// </summary>
        public StringSQL.BaseType TypeBase { get { return StringSQL.GetConnectionType(_dbUrl); } }

        private int _BDD_NUR = -2;
        private bool _BaseIntegrityCheck = true;

        /// <summary>
        /// Bit flags, so a conversion error and an SGBDM update can be flagged at the same time.
        /// </summary>
        [Flags]
        public enum PoolerState
        {
            NoState = 0,
            ConversionError = 0x1,
            UpdatingSGBDM = 0x2,
        }

        private PoolerState _State = PoolerState.NoState;

        public PoolerState State { get { return _State; } }

        /// <summary>
        /// Only the exact tag written by SetReloadBaseTag returns true.
        /// </summary>
        public bool NeedToDownloadFromParent
        {
            get
            {
                if (BDD_UID == "need-download") return true;
                return false;
            }
        }

        /// <summary>
        /// Lowering the cap closes nothing; it only stops _FindAvailableConnection from opening new
        /// links until the count drops below it.
        /// </summary>
        public int MaxConcurrentConnect
        {
            get { return _MaxConcurrentConnect; }
            set
            {
                lock (_ConnectionsAll)
                {
                    _MaxConcurrentConnect = value;
                }
            }
        }

        public int NbActiveConnections { get { lock (_ConnectionsAll) { return _ConnectionsAll.Count; } } }

        /// <summary>
        /// Links handed out and not yet returned: with 3 open and 1 in the idle queue this gives 2.
        /// </summary>
        public int NbUsedConnections { get { lock (_ConnectionsAll) { return _ConnectionsAll.Count - _ConnectionsAvailable.Count; } } }

        /// <summary>
        /// The getter returns a clone so callers cannot change the pool's URL without going through
        /// the setter.
        /// </summary>
        public VNWURL DbURL
        {
            get
            {
                lock (_PoolAccessSyncObj)
                {
                    return _dbUrl?.Clone() ?? new VNWURL();
                }
            }
            set
            {
                lock (_PoolAccessSyncObj)
                {
                    // A la différence entre les deux urls on libère toutes les opérations en cours !!
                    if ((_dbUrl == null || value == null || _dbUrl.Host == "" || _dbUrl.ToString() != value.ToString()))
                    {
                        // Any URL change, a null value or a current empty host closes every link
                        // and drops the schema; CloseConnections also re-arms the startup
                        // sequence, while assigning an identical URL keeps the links.
                        CloseConnections(new ProgressTraitment());
                        InvalidateSchema();
                    }

                    // Null is stored as an empty URL, so GetConnection then fails until a real URL
                    // is assigned.
                    if (value == null)
                    {
                        _dbUrl = new VNWURL();
                        return;
                    }

                    _dbUrl = value;
                }
            }
        }


        /// <summary>
        /// Null means the schema must be loaded again, which BaseSchema does on demand.
        /// </summary>
        private InfoTables _BaseSchema = null;

        /// <summary>
        /// Permet de connaître le schéma de la base sur laquelle on est connecté
        /// </summary>
        public InfoTables BaseSchema
        {
            // The schema lock is held while a connection is fetched and the schema loaded, so
            // concurrent readers wait for one load instead of each running their own.
            get
            {
                lock (_BaseSchemaSyncObject)
                {
                    if (_BaseSchema == null)
                        ReloadSchema(10_000); // On indique 10 secondes de Timeout
                    return _BaseSchema;
                }
            }
        }

        /// <summary>
        /// Obtient une connexion sans limite de temps d'attente
        /// </summary>
        /// <returns>La connexion SQL obtenue</returns>
        public IDbConnection GetConnection(ProgressTraitment ConnectTraitment)
        {
            // Passes -1 so the wait has no time limit, and turns a null result into an exception
            // so callers always get a usable link or an error.
            IDbConnection Connection = GetConnection(ConnectTraitment, -1, false);
            if (Connection == null) throw new UEG_Exception(16777252);
            return Connection;
        }

        /// <summary>
        /// Obtient une connexion d'urgence où toutes les erreurs sont acceptés
        /// </summary>
        /// <returns>La connexion SQL obtenue</returns>
        public IDbConnection GetEmergencyConnection(ProgressTraitment ConnectTraitment)
        {
            // Same as GetConnection but with EmergencyAccepted set, so a schema failure during the
            // startup sequence is tolerated instead of thrown.
            IDbConnection Connection = GetConnection(ConnectTraitment, -1, true);
            if (Connection == null) throw new UEG_Exception(16777252);
            return Connection;
        }

        /// <summary>
        /// L'opération FindConnection au début faite en privée sert uniformement aux deux overloads de GetConnection
        /// </summary>
        /// <param name="logs"></param>
        /// <returns></returns>
        private SqlConnection _FindAvailableConnection(ULog logs)
        {
            lock (_ConnectionsAll)
            {
                // On nettoie d'abord les connexions qui ne servent plus. Pour ce faire on sauvegarde le nombre de liens en fonction du
                // travail qu'on a effectué sur eux
                while (_ConnectionsAvailable.Count > 0)
                {
                    SqlConnection SearchedConnection = _ConnectionsAvailable.Dequeue();
                    // Only old or closed links pay the ping cost; a recent open one is returned at
                    // once in the else branch.
                    if ((DateTime.UtcNow - SearchedConnection.ConnectionDate).TotalSeconds > _TimeBeforeChecking || SearchedConnection.DbConnection.State == ConnectionState.Closed)
                    {
                        // Vérification de la connexion
                        try
                        {
                            using (IDbCommand cmd = SearchedConnection.DbConnection.CreateCommand())
                            {
                                // A closed link makes ExecuteScalar throw, which lands in the
                                // empty catch and leads to the link being replaced.
                                cmd.CommandText = "SELECT 99";
                                if (Convert.ToInt16(cmd.ExecuteScalar()) == 99)
                                {
                                    SearchedConnection.LastChecked = DateTime.UtcNow;
                                    SearchedConnection.InUse = true;
                                    return SearchedConnection;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Ce sera un erreur replaçable, en tous les cas ce n'est en rien dramatique !!
                        logs.Warning("La connexion SQL n°{0} a été réinitialisée, remplacement", SearchedConnection.Id);
                        // Removes the link from every collection; the loop then carries on with
                        // the next idle link.
                        Close(SearchedConnection);
                    }
                    else
                    {
                        SearchedConnection.InUse = true;
                        return SearchedConnection;
                    }
                }

                // Il n'y a pas de connexion disponible, on ouvre une nouvelle connexion SQL
                int nbrConnection = NbActiveConnections;
                // A cap of 0 means unlimited; otherwise, for example, with a cap of 4 and 4 links
                // open, null is returned and the caller waits.
                if (_MaxConcurrentConnect == 0 || nbrConnection < _MaxConcurrentConnect)
                {
                    // The wrapper's provider connection is created but not opened;
                    // AssureConnectionIsOK opens it and runs the startup sequence if needed.
                    SqlConnection SearchedConnection = new SqlConnection(nbrConnection, StringSQL.CreateConnection(_dbUrl));
                    SearchedConnection.InUse = true;
                    _ConnectionsAll.Add(SearchedConnection);
                    _DbConnection2SqlConnection.Add(SearchedConnection.DbConnection, SearchedConnection);
                    return SearchedConnection;
                }
            }

            return null;
        }

        /// <summary>
        /// Connections not registered in the pool are ignored.
        /// </summary>
        public virtual void Close(IDbConnection SqlConnection)
        {
            lock (_ConnectionsAll)
            {
                if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
                {
                    Close(_DbConnection2SqlConnection[SqlConnection]);
                }
            }

        }

        /// <summary>
        /// InUse is cleared first, so the Delock call finds the link not in use and does not
        /// requeue it; it only wakes waiters before the link is removed and physically closed.
        /// Errors are swallowed.
        /// </summary>
        private void Close(SqlConnection Connection)
        {
            lock (_ConnectionsAll)
            {
                try
                {
                    Connection.InUse = false;
                    Delock(Connection.DbConnection);
                    _ConnectionsAll.Remove(Connection);
                    _DbConnection2SqlConnection.Remove(Connection.DbConnection);
                    Connection.DbConnection.Close();
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Does nothing for a link that is already open. Otherwise it reopens the link, saves the
        /// planner settings, runs the startup sequence when _DoOriginalConnection is set, then
        /// raises NewSqlConnection and stamps ConnectionDate.
        /// </summary>
        private void AssureConnectionIsOK(ProgressTraitment ConnectTraitment, SqlConnection Connection, bool EmergencyAccepted)
        {
            if (Connection.DbConnection.State == ConnectionState.Broken || Connection.DbConnection.State == ConnectionState.Closed)
            {
                ConnectTraitment.Logs.Debug("Nouvelle connexion SQL sur «{0}»", _dbUrl.ToSecureString());

                try
                {
                    // Closing first resets a Broken link so Open can be called; failures are
                    // ignored because the link is unusable anyway.
                    Connection.DbConnection.Close();
                }
                catch (Exception)
                {
                }

                Connection.DbConnection.Open();
                Connection.SauveOptimisation();

                // Startup sequence for the first link since the last reset; any exception here
                // reaches GetConnection, which closes the link and wraps the error.
                if (_DoOriginalConnection)
                {
                    System.Version Version_A_Avoir = null;
                    System.Version Version_Actuelle = null;

                    // En premier lieu on teste si la version du serveur ne se pose pas problème !!
                    if (Connection.DbConnection is System.Data.Common.DbConnection SqlCon)
                    {
                        try
                        {
                            var TB = StringSQL.GetConnectionType(_dbUrl);

                            if (TB == StringSQL.BaseType.PostgreSQL)
                            {
                                Version_A_Avoir = LoadPack.PostgreSQL_Conseillee;

                                // ServerVersion is split on space, dot, comma and semicolon:
                                // "14.5" gives Version(14,5) and "9.6.2" gives Version(9,6,2). A
                                // part that is not a number makes Convert.ToInt32 throw, which is
                                // logged below and leaves the version null.
                                string[] VersionString = SqlCon.ServerVersion.Split(new char[] { ' ', '.', ',', ';' });

                                if (VersionString.Length > 3)
                                {
                                    Version_Actuelle = new Version(Convert.ToInt32(VersionString[0]), Convert.ToInt32(VersionString[1]), Convert.ToInt32(VersionString[2]), Convert.ToInt32(VersionString[3]));
                                }
                                else if (VersionString.Length > 2)
                                {
                                    Version_Actuelle = new Version(Convert.ToInt32(VersionString[0]), Convert.ToInt32(VersionString[1]), Convert.ToInt32(VersionString[2]));
                                }
                                else if (VersionString.Length > 1)
                                {
                                    Version_Actuelle = new Version(Convert.ToInt32(VersionString[0]), Convert.ToInt32(VersionString[1]));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parsing failure only logs; with no actual version, the comparison
                            // below is skipped and the update flag keeps its current value.
                            ConnectTraitment.Logs.Warning(ex, "Impossible de rétribuer la version du serveur SQL !");
                        }

                        // Ensuite on verifie si la configuration du serveur convient...
                        if (Version_A_Avoir != null && Version_Actuelle != null)
                        {
                            // 1 - Si la base dépasse les 110.000 magasins, l'ancienne version conseillée suffit

                            try
                            {
                                // Counts rows in magasin with quarantaine = 0; above 110,000, and
                                // when major or minor differ from the recommended version, the
                                // older recommended version is used instead.
                                SQLDirectReader RepCountReader = new SQLDirectReader(Connection.DbConnection, TypeQuery.Scalar, string.Format("SELECT count(*) FROM magasin where quarantaine = 0"));
                                RepCountReader.DatasTraitment += 
                                    delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                                    {
                                        if (Convert.ToInt64(SqlDataResult.ScalarResult) > 110_000)
                                        {
                                            if (Version_Actuelle.Major != Version_A_Avoir.Major || Version_Actuelle.Minor != Version_A_Avoir.Minor)
                                                Version_A_Avoir = LoadPack.PostgreSQL_Conseilleeold;
                                        }
                                    };

                                RepCountReader.Execute(ConnectTraitment);
                            }
                            catch(Exception ex)
                            {
                                // If the count query fails, the older recommended version is used
                                // for the comparison.
                                Version_A_Avoir = LoadPack.PostgreSQL_Conseilleeold;
                            }

                            // Example: recommended 13.4 and actual 12.8 gives 13.4 > 12.8, so the
                            // pool reports that the server should be updated.
                            if (Version_A_Avoir > Version_Actuelle)
                            {
                                _SGBDM_Ideal_Update = false;
                            }
                        }

                        // Stored even when null, so the public version properties reflect this
                        // startup run only.
                        _Version_Actuelle = Version_Actuelle;
                        _Version_A_Avoir = Version_A_Avoir;
                    }
                    else
                        _SGBDM_Ideal_Update = true;

                    // Preset from the pool state so handlers see the version check result;
                    // SGBDM_Can_Be_Updated starts false and only a handler can set it.
                    OriginalSqlConnectionEventArgs EvtArgs = new OriginalSqlConnectionEventArgs();

                    EvtArgs.ConnectionTraitment = ConnectTraitment;
                    EvtArgs.SqlConnection = Connection.DbConnection;
                    EvtArgs.SGBDM_ConsideredUpdate = _SGBDM_Ideal_Update;
                    EvtArgs.SGBDM_Can_Be_Updated = false;
                    EvtArgs.EmergencyAccepted = EmergencyAccepted;

                    // Runs before any InternalDatas or schema access; a handler setting
                    // CancelConnection aborts the open with CancelException.
                    if (PrepareOriginalSqlConnection != null) PrepareOriginalSqlConnection(this, EvtArgs);
                    if (EvtArgs.CancelConnection) throw new CancelException(true);

                    // On commence par effacer l'erreur de conversion si il y en avait une
                    _State &= ~PoolerState.ConversionError;

                    try
                    {
                        // Reads BDDNUR, inserting "-1" when the row is missing; any failure, such
                        // as no InternalDatas table yet, leaves -2 and only logs.
                        _BDD_NUR = Convert.ToInt32(GetInternalDataValue(ConnectTraitment, Connection.DbConnection, SqlConnectionsPool.InternalDataTypes.BddNUR, "-1"));
                    }
                    catch (Exception ex)
                    {
                        _BDD_NUR = -2;
                        ConnectTraitment.Logs.Warning(ex, "Erreur au chargement du NUR de la base");
                    }

                    // Le premier chargement du schéma permet d'effectuer des vérifications au démarage !
                    try
                    {
                        // The first schema load after a reset; a failure may clear the integrity
                        // flag inside ReloadSchema, and it is rethrown unless an emergency link
                        // was requested.
                        ReloadSchema(Connection.DbConnection);
                    }
                    catch
                    {
                        if (!EmergencyAccepted) throw;
                        // Sinon on ignore l'erreur, c'est ce qu'il faut mais en indiquant que le schéma a été perturbé à l'ouverture
                        // du lien
                    }

                    if(OriginalSqlConnection != null)
                    {
                        // Handler results are copied back before the cancel check, so the pool
                        // keeps them even when the open is cancelled.
                        OriginalSqlConnection(this, EvtArgs);

                        Connection.Emergency = EvtArgs.EmergencyDone;
                        _SGBDM_Can_Be_updated = EvtArgs.SGBDM_Can_Be_Updated;
                        _SGBDM_Ideal_Update = EvtArgs.SGBDM_ConsideredUpdate;

                        if (EvtArgs.CancelConnection) throw new CancelException(true);
                    }

                    // An emergency link leaves the flag set, so the next link opened reruns the
                    // startup sequence; Delock closes emergency links, which frees the cap for
                    // that rerun.
                    if (!Connection.Emergency) _DoOriginalConnection = false;
                }

                // Raised for every open, including plain reopenings outside the startup sequence.
                if (NewSqlConnection != null) NewSqlConnection(this, Connection.DbConnection);
                Connection.ConnectionDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// TimeOut is in milliseconds, with -1 meaning no limit; emergency links are not accepted.
        /// </summary>
        public IDbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut)
        {
            return GetConnection(ConnectTraitment, TimeOut, false);
        }

        /// <summary>
        /// Obtient un connexion SQL fonctionnelle, qu'il faut penser à fermer lorsque l'on a plus besoin
        /// </summary>
        /// <param name="ConnectTraitment">Permet le suivre l'évolution dans le temps de cet connexion</param>
        /// <param name="TimeOut">Le temps d'attente maximal pour obtenir la connexion (-1 pour attendre indéfiniment)</param>
        /// <param name="EmergencyAccepted">Indique si une connexion d'urgence est acceptée</param>
        /// <returns>La connexion SQL fonction si on arrive à l'obtenir. Mais en cas d'erreur sur la connexion on retourne null !</returns>
        public virtual IDbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut, bool EmergencyAccepted)
        {
            // A null argument is replaced, so the logging scope and cancellation checks below
            // always have an object to use.
            if (ConnectTraitment == null) ConnectTraitment = new ProgressTraitment();

            using (ConnectTraitment.Logs.Do("Attente de connexion SQL"))
            {
                // Start of the overall deadline checked after each unsuccessful round.
                DateTime enter = DateTime.UtcNow;

                while (true)
                {
                    // On vérifie au début si l'utilisateur n'a pas annulé la connexion, en tenant en compte de la possibilité
                    ConnectTraitment?.CancelCheck();

                    try
                    {
                        SqlConnection Connection = null;

                        if (ConnectTraitment != null)
                        {
                            // Failing to enter the monitor in time throws TimeoutException here,
                            // which the outer catch wraps in UEG_Exception.
                            if (!ConnectTraitment.CancelableEnterMonitor(_PoolAccessSyncObj, TimeOut))
                                throw new TimeoutException();
                        }
                        else if (TimeOut == -1)
                            Monitor.Enter(_PoolAccessSyncObj);
                        else if (!Monitor.TryEnter(_PoolAccessSyncObj, TimeOut))
                            throw new TimeoutException();

                        try
                        {
                            // Checked under the monitor, so the DbURL setter cannot swap the URL
                            // between this check and the opening of a link.
                            if (_dbUrl.Host == "")
                                throw new UEG_Exception(33554570);

                            SqlAccessLockContext LockingContext;

                            // LLocking context means access to database is prohibited
                            lock (_LOCKING_CONTEXTS)
                            {
                                // Read under the context lock to get a consistent snapshot;
                                // ReleaseExclusiveAccess changes it without taking the pool
                                // monitor.
                                LockingContext = _LOCKING_CONTEXT;
                            }

                            // While another thread holds exclusive access, no link is handed out;
                            // the owner thread keeps getting links so it can work under its own
                            // lock.
                            if (LockingContext == null || LockingContext.LockingThread == Thread.CurrentThread)
                            {
                                Connection = _FindAvailableConnection(ConnectTraitment.Logs);

                                // On a trouvé une connexion disponible !
                                if (Connection != null)
                                {
                                    try
                                    {
                                        Connection.thread = Thread.CurrentThread;

                                        // Can throw on open failure, cancellation or a startup
                                        // schema error; the catch then drops the link so the next
                                        // attempt starts from a fresh one.
                                        AssureConnectionIsOK(ConnectTraitment, Connection, EmergencyAccepted);

                                        return Connection.DbConnection;
                                    }
                                    catch (Exception Thrown)
                                    {
                                        Close(Connection);
                                        // The exception goes on to the outer catch, which wraps it
                                        // with the server name.
                                        throw Thrown;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // A successful return also passes through here, but then skips the Set
                            // below.
                            Monitor.Exit(_PoolAccessSyncObj);
                        }
                        // Passes the wake-up on to another waiter, because this round obtained
                        // nothing.
                        _PoolChangedEvent.Set();
                    }
                    catch (Exception Thrown)
                    {
                        string ServerName = _dbUrl.Host;
                        if (_dbUrl.Port > 0)
                            ServerName += ":" + _dbUrl.Port.ToString();

                        // Every failure inside a round, including the monitor timeout, becomes
                        // UEG_Exception 16777251 with host or host:port; the deadline
                        // TimeoutException below is thrown unwrapped.
                        throw new UEG_Exception(Thrown, 16777251, ServerName);
                    }

                    int SeekDelay;

                    // Example: TimeOut 1200 after 900 ms gives a 300 ms wait; after 100 ms, 1100
                    // is capped to 500; after 1200 ms the call times out.
                    if (TimeOut != -1)
                    {
                        TimeSpan Elapsed = DateTime.UtcNow - enter;

                        SeekDelay = TimeOut - (int)Elapsed.TotalMilliseconds;
                        if (SeekDelay <= 0)
                            throw new TimeoutException();

                        if (SeekDelay > _SeekCancelTimeOut)
                            SeekDelay = _SeekCancelTimeOut;
                    }
                    else
                        SeekDelay = _SeekCancelTimeOut;

                    // Returns early when Delock, ReleaseExclusiveAccess or another round sets the
                    // event, otherwise after SeekDelay.
                    _PoolChangedEvent.WaitOne(SeekDelay);
                }
            }
        }

        /// <summary>
        /// Permet de connaître le niveau de verrouillage exclusif [0..100] en cours de nos opérations.
        /// </summary>
        public int ExclusiveLockProgress
        {
            // Read under the context lock; 0 when no exclusive context is held.
            get
            {
                lock (_LOCKING_CONTEXTS)
                {
                    if (_LOCKING_CONTEXT != null)
                        return _LOCKING_CONTEXT.LockProgress;
                    return 0;
                }
            }
        }

        /// <summary>
        /// SqlMaintenanceOperation.None when no exclusive context is held.
        /// </summary>
        public SqlMaintenanceOperation ExclusiveLockReason
        {
            get
            {
                lock (_LOCKING_CONTEXTS)
                {
                    if (_LOCKING_CONTEXT != null)
                        return _LOCKING_CONTEXT.LockReason;
                    return SqlMaintenanceOperation.None;
                }
            }

        }

        /// <summary>
        /// Permet d'obtenir un accès exclusif à la connexion SQL, il faut absolument l'appeler avec
        /// un usage de « using » pour que l'accès exclusif retourne normalement à la normale
        /// </summary>
        /// <param name="LockTraitment"></param>
        /// <param name="SqlConnection"></param>
        /// <param name="Reason"></param>
        /// <param name="Explain"></param>
        /// <returns></returns>
        public SqlAccessLockContext ObtainExclusiveAccess(ProgressTraitment LockTraitment, IDbConnection SqlConnection, SqlMaintenanceOperation Reason, string Explain)
        {
            // Waits without a time limit.
            return ObtainExclusiveAccess(LockTraitment, SqlConnection, Reason, Explain, -1);
        }

        /// <summary>
        /// Permet d'obtenir un accès exclusif à la connexion SQL, il faut absolument l'appeler avec
        /// un usage de « using » pour que l'accès exclusif retourne normalement à la normale
        /// </summary>
        /// <param name="LockTraitment"></param>
        /// <param name="SqlConnection"></param>
        /// <param name="Reason"></param>
        /// <param name="Explain"></param>
        /// <param name="TimeOut"></param>
        /// <returns></returns>
        public SqlAccessLockContext ObtainExclusiveAccess(ProgressTraitment LockTraitment, IDbConnection SqlConnection, SqlMaintenanceOperation Reason, string Explain, int TimeOut)
        {
            SqlAccessLockContext LockContext = new SqlAccessLockContext(Reason, Explain);
            DateTime Start = DateTime.UtcNow;

            while (true)
            {
                if (LockTraitment != null)
                {
                    if (!LockTraitment.CancelableEnterMonitor(_PoolAccessSyncObj, TimeOut))
                        throw new TimeoutException();
                }
                else if (TimeOut == -1)
                    Monitor.Enter(_PoolAccessSyncObj);
                else if (!Monitor.TryEnter(_PoolAccessSyncObj, TimeOut))
                    throw new TimeoutException();

                try
                {
                    lock (_LOCKING_CONTEXTS)
                    {
                        // The owner thread may nest: a second call pushes another context on top
                        // of its first.
                        if (_LOCKING_CONTEXT == null || _LOCKING_CONTEXT.LockingThread == Thread.CurrentThread)
                        {
                            _LOCKING_CONTEXTS.Push(LockContext);
                            _LOCKING_CONTEXT = LockContext;

                            // Close all non-private connections
                            foreach (SqlConnectionsPool.SqlConnection OtherConnection in _ConnectionsAll.ToArray())
                            {
                                // Closed links are cut off even if other threads are using them,
                                // and those threads' later Delock calls find nothing to return.
                                if (OtherConnection.DbConnection != SqlConnection)
                                    Close(OtherConnection);
                            }

                            return LockContext;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_PoolAccessSyncObj);
                }

                // Same remaining-time calculation as in GetConnection, with 500 ms slices.
                int SeekDelay;

                if (TimeOut != -1)
                {
                    TimeSpan Elapsed = DateTime.UtcNow - Start;

                    SeekDelay = TimeOut - (int)Elapsed.TotalMilliseconds;
                    if (SeekDelay <= 0)
                        throw new TimeoutException();

                    if (SeekDelay > _SeekCancelTimeOut)
                        SeekDelay = _SeekCancelTimeOut;
                }
                else
                    SeekDelay = _SeekCancelTimeOut;

                _PoolChangedEvent.WaitOne(SeekDelay);
            }
        }

        /// <summary>
        /// Permet de relacher le contexte exclusif d'accès à la base de données.
        /// </summary>
        /// <param name="Context"></param>
        public void ReleaseExclusiveAccess(SqlAccessLockContext Context)
        {
            lock (_LOCKING_CONTEXTS)
            {
                if (_LOCKING_CONTEXTS.Count < 1)
                    throw new Exception(LoadPack.Translate("Aucun de verrouillage en cours !"));

                _LOCKING_CONTEXTS.Pop();

                if (_LOCKING_CONTEXTS.Count > 0)
                    _LOCKING_CONTEXT = _LOCKING_CONTEXTS.Peek();
                else
                    _LOCKING_CONTEXT = null;
            }

            _PoolChangedEvent.Set();
        }

        /// <summary>
        /// The next BaseSchema read reloads the schema through a pooled connection.
        /// </summary>
        public void InvalidateSchema()
        {
            lock (_BaseSchemaSyncObject)
            {
                _BaseSchema = null;
            }
        }

        /// <summary>
        /// Permet de recharger le schéma de la base
        /// </summary>
        /// <param name="SqlConnection">La connexion SQL à utiliser</param>
        public void ReloadSchema(IDbConnection SqlConnection)
        {
            try
            {
                lock (_BaseSchemaSyncObject)
                {
                    InvalidateSchema();
                    _BaseSchema = InfoTables.GetShema(SqlConnection);
                }
            }
            catch (Exception ex)
            {
                // A true result means the error is considered an integrity problem, so the base is
                // flagged as not okay.
                if (GetBaseIntegrity(ex, SqlConnection))
                    SetBaseIntegrity(false);
                throw;
            }
        }

        /// <summary>
        /// Indique si l'erreur rencontrée remet en cause l'intégrité de la base
        /// </summary>
        /// <param name="ex">L'erreur rencontrée</param>
        /// <param name="SqlConnection">La connexion SQL utilisée</param>
        public bool GetBaseIntegrity(Exception ex, IDbConnection SqlConnection)
        {
            Exception Current = ex;
            // ConnectionState is a flags enum, so the Broken bit is tested with a mask.
            bool IntegrityError = (SqlConnection.State & ConnectionState.Broken) != ConnectionState.Broken && SqlConnection.State != ConnectionState.Closed;

            for (; Current != null; Current = Current.InnerException)
            {
                if (Current is UEG_Exception UegError && UegError.UError.IdErr == 16777251)
                {
                    IntegrityError = false;
                    break;
                }

                if (Current is CancelException)
                {
                    IntegrityError = false;
                    break;
                }
            }

            return IntegrityError;
        }

        /// <summary>
        /// Permet de recharger le schéma de la base
        /// </summary>
        /// <param name="Timeout">Le temps d'attente pour se procurer le lien de connexion SQL</param>
        public void ReloadSchema(int Timeout)
        {
            ReloadSchema(new ProgressTraitment(), Timeout);
        }

        /// <summary>
        /// Permet de recharger le schéma de la base
        /// </summary>
        /// <param name="Timeout">Le temps d'attente pour se procurer le lien de connexion SQL</param>
        public void ReloadSchema(ProgressTraitment LoadTraitment, int Timeout)
        {
            IDbConnection SqlCon = GetConnection(LoadTraitment, Timeout);
            try
            {
                ReloadSchema(SqlCon);
            }
            finally
            {
                Delock(SqlCon);
            }
        }

        /// <summary>
        /// Returns a link to the pool: unknown or already released links are ignored, emergency
        /// links are closed, others join the idle queue. Waiters are signalled in every case.
        /// </summary>
        public void Delock(IDbConnection Connection)
        {
            if (Connection == null) return;

            lock (_ConnectionsAll)
            {
                if (_DbConnection2SqlConnection.ContainsKey(Connection))
                {
                    SqlConnection SqlCon = _DbConnection2SqlConnection[Connection];
                    if (SqlCon != null && SqlCon.InUse)
                    {
                        SqlCon.InUse = false;

                        if (SqlCon.Emergency)
                            Close(SqlCon);
                        else
                            _ConnectionsAvailable.Enqueue(SqlCon);
                    }
                }
            }

            _PoolChangedEvent.Set();
        }

        /// <summary>
        /// Ferme tous les liaisons SQL du serveur associé au connecteur
        /// </summary>
        public void CloseConnections(ProgressTraitment closeTraitment)
        {
            lock (_PoolAccessSyncObj)
            {
                try
                {
                    lock (_ConnectionsAll)
                    {
                        if (_ConnectionsAll.Count > 0)
                        {
                            closeTraitment.Logs.Debug("Fermeture des liens SQL !");

                            foreach (SqlConnection SqlData in _ConnectionsAll)
                            {
                                try
                                {
                                    SqlData.DbConnection.Close();
                                }
                                catch (Exception ex)
                                {

                                }
                            }

                            _ConnectionsAvailable.Clear();
                            _DbConnection2SqlConnection.Clear();
                            _ConnectionsAll.Clear();
                        }
                    }

                    // Il n'est plus valide !! On le reprendra quand on a la main !!
                    InvalidateSchema();

                    // Resets the per-base state, so values from the previous base are not reported
                    // for the next one.
                    _SetBaseUID("");
                    SetBaseIntegrity(true);
                    _SGBDM_Can_Be_updated = false;
                    _SGBDM_Ideal_Update = true;
                    _DoOriginalConnection = true;
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Selects a random 12-character Base64 string from 8 random bytes and returns true only if
        /// the same text is read back; Base64 contains no quote, so the literal stays well formed.
        /// Any error gives false.
        /// </summary>
        public bool TestConnector(ProgressTraitment Traitment, IDbConnection Connection)
        {
            bool isOk = false;

            RandomNumberGenerator Rnd = RandomNumberGenerator.Create();
            byte[] Dats = new byte[8];
            Rnd.GetBytes(Dats);
            string challenge = Convert.ToBase64String(Dats);

            // On effectue un simple SELECT qui doit nous renvoyer la valeur de contrôle
            try
            {
                SQLDirectReader Test = new SQLDirectReader(Connection, string.Format("SELECT '{0}'", challenge));
                Test.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        if (SqlDataResult.DataReader.GetString(0) == challenge)
                            isOk = true;
                    }
                };
                Test.Execute(Traitment);
            }
            catch
            {

            }

            return isOk;
        }


        /// <summary>
        /// Case-insensitive substring match of the provider message against a fixed list; for
        /// example, a message containing "Deadlock detected" returns true.
        /// </summary>
        public bool IsSGBDMOverloaded(DbException e)
        {
            string Message = e.Message.ToLower();

            // "server closed the connection unexpectedly"
            // "Could not read block 3591586 in file..."
            // Timeout - Deadlock - Cpacité
            // Invalid Column - Invalid object name 
            if (Message.Contains("timeout") || Message.Contains("deadlock")
                || Message.Contains("could not read block") || Message.Contains("canceling statement due")
                || Message.Contains("permission denied") || Message.Contains("invalid block"))

                return true;

            return false;
        }

        /// <summary>
        /// Non-database exceptions, after UEG_Exception.ContainsDbError searches them, return
        /// false.
        /// </summary>
        public bool IsSGBDMOverloaded(Exception e)
        {
            DbException SqlErreur = UEG_Exception.ContainsDbError(e);
            if (SqlErreur == null) return false;
            return IsSGBDMOverloaded(SqlErreur);
        }

        /// <summary>
        /// Stores "&lt;recommended version&gt;/&lt;product version&gt;" under SGBDM_NO_UPDATE and
        /// stops reporting an update as needed for this session.
        /// </summary>
        public void SignalNoSGBDMUpdateWanted(ProgressTraitment SignalTraitment, IDbConnection SqlConnection)
        {
            SetInternalDataValue(SignalTraitment, SqlConnection, InternalDataTypes.StopAskSGBDMUpdateAsk, _Version_A_Avoir.ToString()+"/"+ LoadPack.ProductVersion.ToString());
            _SGBDM_Ideal_Update = true;
        }

        /// <summary>
        /// Only sets or clears the UpdatingSGBDM bit in State.
        /// </summary>
        public void SignalSGBDMLockForUpdate(bool Block)
        {
            if (Block)
                _State |= PoolerState.UpdatingSGBDM;
            else
                _State &= ~PoolerState.UpdatingSGBDM;
        }

        /// <summary>
        /// Signale une erreur de conversion dans l'état du pool
        /// </summary>
        public void SignalConversionError()
        {
            _State |= PoolerState.ConversionError;
        }

        /// <summary>
        /// Changes only the in-memory UID; ChangeBDDTag also stores it in InternalDatas.
        /// </summary>
        public void _SetBaseUID(string BaseUID)
        {
            _BDD_UID = BaseUID;
        }

        /// <summary>
        /// Reads at most one row. Returns false only when the inner exception is a DbException
        /// classed as TableNotFound, and rethrows other DbExceptions. Other failures, including
        /// ones without an inner exception, count as the table existing.
        /// </summary>
        public bool TestTable(ProgressTraitment TestTraitment, IDbConnection SqlConnection, string TableName)
        {
            try
            {
                SQLDirectReader SqlReader = new SQLDirectReader(SqlConnection, "SELECT * FROM " + TableName + " LIMIT 1");
                SqlReader.Execute(TestTraitment);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ex = ex.InnerException;

                    if (ex is DbException SqlEx)
                    {
                        if (StringSQL.GetSqlCommonError(SqlEx) == StringSQL.SqlCommonError.TableNotFound)
                            return false;

                        throw ex; // C'est une vrai erreur
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Permet d'assurer que la table InternalDatas s'utilise correctement dans le contexte du verrou de la base SQL
        /// du pool de connecteur
        /// </summary>
        /// <param name="CheckTraitment">Traitement de contrôle</param>
        /// <param name="SqlConnection">Connexion au serveur SQL à vérifier</param>
        public void AssureInternalConfigTableExists(ProgressTraitment CheckTraitment, IDbConnection SqlConnection)
        {
            lock (_InternalValueSyncObj)
            {
                // A la première exécution cette table n'existera pas
                if (!TestTable(CheckTraitment, SqlConnection, "internaldatas"))
                {
                    // data_name is the primary key, so each key has at most one row; keys and
                    // values are limited to 255 characters.
                    SQLDirectReader CreateTable = new SQLDirectReader(SqlConnection, "", new SQLQuery(0, TypeQuery.NonQuery, "CREATE TABLE InternalDatas (data_name VARCHAR(255) NOT NULL, data_value VARCHAR(255) NOT NULL, PRIMARY KEY(data_name))"));
                    CreateTable.Execute();
                }

                GetInternalDataValue(CheckTraitment, SqlConnection, SqlConnectionsPool.InternalDataTypes.LastBackup, "2000-01-01 00:00:00");
                GetInternalDataValue(CheckTraitment, SqlConnection, SqlConnectionsPool.InternalDataTypes.LastRestore, StringSQL.FormatSQLDateTime(System.DateTime.Now));
            }
        }

        /// <summary>
        /// Each member needs a case in GetKeyFromInternalDataTypes, otherwise reading or writing it
        /// throws NotSupportedException.
        /// </summary>
        public enum InternalDataTypes
        {
            TagBase = 0,
            StopAskSGBDMUpdateAsk,

            BddNUR,

            LastBackup, LastRestore,

            LastSyncBDD,

            LastSyncRepMap,

            CleanRepMap,

            UpgradeDb,

            PolarisBinaryDate,
            ParamRevision,
            FileRevision,
            PolarisMaj,
        };

        /// <summary>
        /// Maps a member to the data_name stored in InternalDatas; these strings are the persistent
        /// keys.
        /// </summary>
        private string GetKeyFromInternalDataTypes(SqlConnectionsPool.InternalDataTypes Type)
        {
            switch (Type)
            {
                case SqlConnectionsPool.InternalDataTypes.TagBase:
                    return "BDDTAG";
                case SqlConnectionsPool.InternalDataTypes.StopAskSGBDMUpdateAsk:
                    return "SGBDM_NO_UPDATE";
                case SqlConnectionsPool.InternalDataTypes.BddNUR:
                    return "BDDNUR";
                case SqlConnectionsPool.InternalDataTypes.LastBackup:
                    return "LAST_BACKUP";
                case SqlConnectionsPool.InternalDataTypes.LastRestore:
                    return "LAST_RESTORE";
                case SqlConnectionsPool.InternalDataTypes.LastSyncBDD:
                    return "LAST_SYNC";
                case SqlConnectionsPool.InternalDataTypes.LastSyncRepMap:
                    return "LAST_SYNC_REPMAP";
                case SqlConnectionsPool.InternalDataTypes.CleanRepMap:
                    return "CLEANED_REPMAP";
                case SqlConnectionsPool.InternalDataTypes.UpgradeDb:
                    return "UPGRADEDB";
                case SqlConnectionsPool.InternalDataTypes.PolarisBinaryDate:
                    return "POLARIS_BINARY_DATE";
                case SqlConnectionsPool.InternalDataTypes.ParamRevision:
                    return "PARAM_REVISION";
                case SqlConnectionsPool.InternalDataTypes.FileRevision:
                    return "FILE_REVISION";
                case SqlConnectionsPool.InternalDataTypes.PolarisMaj:
                    return "POLARIS_UPDATE";
                default:
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Only the backup and restore dates are mirrored in memory; other keys are not cached.
        /// </summary>
        private void _AffectCacheValues(InternalDataTypes Type, string Value)
        {
            switch (Type)
            {
                case InternalDataTypes.LastBackup:
                    _BDD_LAST_BACKUP = StringSQL.FromSQLDateTime(Value);
                    break;

                case InternalDataTypes.LastRestore:
                    _BDD_LAST_RESTORE = StringSQL.FromSQLDateTime(Value);
                    break;
            }
        }

        /// <summary>
        /// Reads the row for the key and returns it; when the row is missing, it inserts
        /// DefaultValue and returns that. Example: no LAST_BACKUP row with default "2000-01-01
        /// 00:00:00" inserts it, and LastBackup becomes 2000-01-01. Runs under the InternalDatas
        /// lock.
        /// </summary>
        public string GetInternalDataValue(ProgressTraitment GetTraitment, IDbConnection SqlConnection, InternalDataTypes Type, string DefaultValue)
        {
            lock (_InternalValueSyncObj)
            {
                string SqlUID = GetKeyFromInternalDataTypes(Type);

                SQLDirectReader Reader = new SQLDirectReader(SqlConnection, string.Format("SELECT data_value FROM InternalDatas WHERE data_name = '{0}'", SqlUID));
                // Reset first, so a null after Execute means no row matched.
                Reader.ContextReturnData = null;
                Reader.DatasTraitment += SQLDirectReader.ReadScalarDataTraitment;
                Reader.Execute(GetTraitment);

                if (Reader.ContextReturnData != null)
                {
                    string ReturnedValue = Convert.ToString(Reader.ContextReturnData);
                    _AffectCacheValues(Type, ReturnedValue);
                    return ReturnedValue;
                }

                // The default is escaped with AddSlash, while the key comes from the fixed switch
                // above.
                new SQLDirectReader(SqlConnection, new SQLQuery(0, TypeQuery.NonQuery, string.Format("INSERT INTO InternalDatas (data_name, data_value) VALUES ('{0}', '{1}')", SqlUID, StringSQL.AddSlash(DefaultValue)))).Execute(GetTraitment);
                _AffectCacheValues(Type, DefaultValue);
                return DefaultValue;
            }
        }

        /// <summary>
        /// Reading with Value as the default means a missing row is inserted with Value and returns
        /// it, so no UPDATE follows; an existing equal value is left alone. Only a different stored
        /// value is updated, for example "A" stored and "B" requested.
        /// </summary>
        public void SetInternalDataValue(ProgressTraitment SetTraitment, IDbConnection SqlConnection, InternalDataTypes Type, string Value)
        {
            lock (_InternalValueSyncObj)
            {
                if (GetInternalDataValue(SetTraitment, SqlConnection, Type, Value) == Value) return;
                new SQLDirectReader(SqlConnection, new SQLQuery(0, TypeQuery.NonQuery, string.Format("UPDATE InternalDatas SET data_value = '{1}' WHERE data_name = '{0}'", GetKeyFromInternalDataTypes(Type), StringSQL.AddSlash(Value)))).Execute(SetTraitment);
                _AffectCacheValues(Type, Value);
            }
        }

        /// <summary>
        /// Upserts the version of one entry in tableversion using ON CONFLICT, which needs a unique
        /// constraint on nomtable.
        /// </summary>
        public void ForceRemiseAJour(ProgressTraitment SetTraitment, IDbConnection SqlConnection, string NomFichier, decimal version)
        {
            lock (_InternalValueSyncObj)
            {
                new SQLDirectReader(SqlConnection, new SQLQuery(0, TypeQuery.NonQuery, string.Format("INSERT INTO tableversion (nomtable, version) values('{0}', {1}) ON CONFLICT (nomtable) DO UPDATE SET version = {1}", StringSQL.AddSlash(NomFichier), StringSQL.FormatSQLDecimal(version)))).Execute(SetTraitment);
            }
        }

        /// <summary>
        /// Permet de changer d'étiquette d'identification de la base
        /// </summary>
        /// <param name="ChangeTraitment">Traitements effectué à l'installation</param>
        /// <param name="SqlConnection">Connexion SQL courante</param>
        /// <param name="NewTag">Nouvelle marque (id universel) de la base</param>
        public void ChangeBDDTag(ProgressTraitment ChangeTraitment, IDbConnection SqlConnection, string NewTag)
        {
            SetInternalDataValue(ChangeTraitment, SqlConnection, InternalDataTypes.TagBase, NewTag);
            _SetBaseUID(NewTag);
        }

        /// <summary>
        /// Afterwards NeedToDownloadFromParent reports true and IsBaseOkay reports false, until
        /// CloseConnections resets both.
        /// </summary>
        public void SetReloadBaseTag(ProgressTraitment ChangeTraitment, IDbConnection SqlConnection)
        {
            ChangeBDDTag(ChangeTraitment, SqlConnection, "need-download");
            _BaseIntegrityCheck = false;
        }

        public void SetBaseIntegrity(bool baseIntegrity)
        {
            _BaseIntegrityCheck = baseIntegrity;
        }

        /// <summary>
        /// Looks the link up under the pool lock but runs the SET commands outside it; a connection
        /// not registered in the pool is ignored.
        /// </summary>
        public void SetOptimisation(IDbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            SqlConnection Connection = null;

            lock (_ConnectionsAll)
            {
                if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
                {
                    Connection = _DbConnection2SqlConnection[SqlConnection];
                }
            }

            if (Connection != null)
            {
                Connection.SetOptimisation(geqo_threshold, join_collapse_limit, from_collapse_limit);
            }
        }

        /// <summary>
        /// Same lookup as SetOptimisation; restores the values saved when the link was last opened.
        /// </summary>
        public void RestaureOptimisation(IDbConnection SqlConnection)
        {
            SqlConnection Connection = null;

            lock (_ConnectionsAll)
            {
                if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
                {
                    Connection = _DbConnection2SqlConnection[SqlConnection];
                }
            }

            if (Connection != null)
            {
                Connection.RestaureOptimisation();
            }
        }
    }
}
