/*
 * Runs one or more SQL statements over a single connection and hands each result to subscribed
 * handlers before closing it. The connection is either a fixed IDbConnection or one borrowed from
 * an ISqlConnectionsPool. Execute picks the connection, steps through _Queries in order and calls
 * TraitmentQuery for each. TraitmentQuery builds the command, raises BeforeSQLExecute, runs it
 * according to the query type, wraps the outcome in a SQLReaderResult and raises DatasTraitment.
 * While a command runs it is held in _CancelableCurrentDbCommand so OnCancel can abort it, and
 * _CurrentSqlConnection is set only during Execute so handlers can build extra commands with
 * CreateCommand. Static helpers cover scalar reads, callback-based quick queries and a
 * process-wide cached geqo_threshold value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net.Sockets;
using LoadResources;
using logger;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL;

public class SQLDirectReader : ProgressTraitment, ISqlConnectionUser
{
    /// <summary>
    /// Set only while Execute runs and reset in its finally block; CreateCommand refuses to work
    /// while it is null.
    /// </summary>
    private IDbConnection _CurrentSqlConnection;
    /// <summary>
    /// Command currently in flight, read by OnCancel from whichever thread cancels; cleared after
    /// each query and by CloseCommand.
    /// </summary>
    private IDbCommand _CancelableCurrentDbCommand;
    /// <summary>
    /// Each constructor sets exactly one of _Lieur and _DirectConnection; Execute uses
    /// _DirectConnection when present, otherwise borrows from _Lieur and hands the connection back
    /// with Delock.
    /// </summary>
    private readonly ISqlConnectionsPool _Lieur;
    private readonly IDbConnection _DirectConnection;

    /// <summary>
    /// Passed to BeforeSQLExecute handlers for each statement, letting them inspect the query, veto
    /// it or change its timeout.
    /// </summary>
    public class BeforeSQLExecuteEventArgs
    {
        public readonly SQLQuery Query;
        /// <summary>
        /// Setting it true skips the statement: TraitmentQuery returns without executing and
        /// CreateCommand returns null.
        /// </summary>
        public bool CancelExecution = false;
        /// <summary>
        /// This initial value is overwritten with _QueryTimeOut before the event is raised, so
        /// handlers see the reader's timeout; whatever value they leave is applied to the command.
        /// </summary>
        public int CommandTimeout = 10800;

        internal BeforeSQLExecuteEventArgs(SQLQuery query)
        {
            Query = query;
        }
    }

    public object[] ContextDatas
    {
        // Throws InvalidCastException when ContextData holds something other than an object array;
        // a null ContextData comes back as null.
        get { return (Object[])ContextData; }
    }

    public object[] ContextReturnDatas
    {
        // Array covariance lets the string[] stored by ReadNoListDataTraitment pass this cast,
        // while the single value stored by ReadScalarDataTraitment or ReadNbModifDataTraitment
        // would fail it.
        get { return (Object[])ContextReturnData; }
    }

    public IDbConnection SQLConnection
    {
        get { return _CurrentSqlConnection; }
    }

    private int _QueryTimeOut;

    public int QueryTimeOut
    {
        get { return _QueryTimeOut; }
        set
        {
            // Values above 1,200,000 are stored as 0, which an IDbCommand treats as no timeout:
            // 1,500,000 becomes 0 while 600 is kept. The field starts at 0, so a reader whose
            // timeout is never set also runs without a limit.
            if (value > 20 * 60 * 1000)
            {
                _QueryTimeOut = 0;
            }
            else
            {
                _QueryTimeOut = value;
            }
        }
    }

    public delegate void DataReadyEventHandler(SQLDirectReader Reader, SQLReaderResult SqlDataResult);

    public delegate void DataTraitmentEventHandler(SQLDirectReader Reader, SQLReaderResult SqlDataResult);

    /// <summary>
    /// Raised once per executed statement with its result; the data reader is closed right after
    /// the handlers return, so rows must be consumed inside the handler.
    /// </summary>
    public event DataTraitmentEventHandler DatasTraitment;

    public delegate void QuickSqlCallbackHandler(IDataReader results);

    public delegate void RawTraitementEventHandler(SQLDirectReader Reader);

    /// <summary>
    /// Raised once after every query in _Queries has completed, not per query.
    /// </summary>
    public event RawTraitementEventHandler RawTraitement;
    /// <summary>
    /// Raised just before each query runs, ahead of BeforeSQLExecute.
    /// </summary>
    public event RawTraitementEventHandler EvDatasTraitement;
    private SQLQuery[] _Queries;
    private string _Title = "";

    public delegate void BeforeSQLExecuteEventHandler(
        SQLDirectReader Reader,
        SQLDirectReader.BeforeSQLExecuteEventArgs Args);

    public event BeforeSQLExecuteEventHandler BeforeSQLExecute;

    /// <summary>
    /// The string-based constructors wrap the text in a SQLQuery with UID 0, and those without a
    /// TypeQuery leave the query type at the enum's default value.
    /// </summary>
    public SQLDirectReader(IDbConnection SQLLink) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Queries = Array.Empty<SQLQuery>();
    }

    public SQLDirectReader(IDbConnection SQLLink, string SqlQuery) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Queries = new SQLQuery[] { new SQLQuery(0, SqlQuery) };
    }

    public SQLDirectReader(IDbConnection SQLLink, TypeQuery QueryType, string SqlQuery) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Queries = new SQLQuery[] { new SQLQuery(0, QueryType, SqlQuery) };
    }

    public SQLDirectReader(IDbConnection SQLLink, string Title, string SqlQuery) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Title = Title;
        _Queries = new SQLQuery[] { new SQLQuery(0, SqlQuery) };
    }

    public SQLDirectReader(IDbConnection SQLLink, string Title, TypeQuery QueryType, string SqlQuery) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Title = Title;
        _Queries = new SQLQuery[] { new SQLQuery(0, QueryType, SqlQuery) };
    }

    public SQLDirectReader(IDbConnection SQLLink, SQLQuery Query) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Queries = new SQLQuery[] { Query };
    }

    public SQLDirectReader(IDbConnection SQLLink, string Title, SQLQuery Query) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Title = Title;
        _Queries = new SQLQuery[] { Query };
    }

    public SQLDirectReader(IDbConnection SQLLink, string Title, SQLQuery[] Queries) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Title = Title;
        _Queries = Queries;
    }

    public SQLDirectReader(IDbConnection SQLLink, SQLQuery[] Queries) : base((ULog)null)
    {
        _DirectConnection = SQLLink;
        _Queries = Queries;
    }

    /// <summary>
    /// Pool-based counterparts of the constructors above; a connection is borrowed per Execute call
    /// rather than at construction.
    /// </summary>
    public SQLDirectReader(ISqlConnectionsPool SQLLink) : base((ULog)null)
    {
        _Lieur = SQLLink;
        _Queries = Array.Empty<SQLQuery>();
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string SqlQuery) : base((ULog)null)
    {
        _Lieur = SQLLink;
        _Queries = new SQLQuery[] { new SQLQuery(0, SqlQuery) };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, TypeQuery QueryType, string SqlQuery) : base((ULog)null)
    {
        _Lieur = SQLLink;
        _Queries = new SQLQuery[] { new SQLQuery(0, QueryType, SqlQuery) };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string Title, string SqlQuery) : base((ULog)null)
    {
        _Lieur = SQLLink;
        _Title = Title;
        _Queries = new SQLQuery[] { new SQLQuery(0, SqlQuery) };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string Title, TypeQuery QueryType, string SqlQuery) : base((ULog)null)
    {
        _Lieur = SQLLink;
        _Title = Title;
        _Queries = new SQLQuery[] { new SQLQuery(0, QueryType, SqlQuery) };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string Title, SQLQuery Query) : base((ULog)null)
    {
        _Lieur = SQLLink;
        _Title = Title;
        _Queries = new SQLQuery[] { Query };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string Title, SQLQuery[] Queries) : base((ULog)null)
    {
        _Lieur = SQLLink;
        _Title = Title;
        _Queries = Queries;
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, SQLQuery[] Queries) : base((ULog)null)
    {
        _Lieur = SQLLink;
        _Queries = Queries;
    }

    /// <summary>
    /// Returns the same reader so a handler can be attached inline, as in new SQLDirectReader(pool,
    /// sql).OnData(h).Execute(t); a null handler is ignored.
    /// </summary>
    public SQLDirectReader OnData(DataTraitmentEventHandler doEvent)
    {
        if (doEvent != null)
        {
            DatasTraitment += doEvent;
        }

        return this;
    }

    /// <summary>
    /// Returns the first column of the last row read, or null when no row comes back; with rows 5
    /// then 7 the result is 7.
    /// </summary>
    public static object Scalar(ProgressTraitment traitment, ISqlConnectionsPool sqlPool, string query)
    {
        object ret = null;
        SQLDirectReader reader = new SQLDirectReader(sqlPool, query);
        reader.DatasTraitment += delegate(SQLDirectReader reader, SQLReaderResult result)
        {
            while (result.DataReader.Read())
            {
                ret = result.DataReader.GetValue(0);
            }
        };

        reader.Execute(traitment);

        return ret;
    }

    /// <summary>
    /// Same as the pool overload, but the caller-owned connection is never released by Execute.
    /// </summary>
    public static object Scalar(ProgressTraitment traitment, IDbConnection sqlConnection, string query)
    {
        object ret = null;
        SQLDirectReader reader = new SQLDirectReader(sqlConnection, query);
        reader.DatasTraitment += delegate(SQLDirectReader reader, SQLReaderResult result)
        {
            while (result.DataReader.Read())
            {
                ret = result.DataReader.GetValue(0);
            }
        };

        reader.Execute(traitment);

        return ret;
    }

    /// <summary>
    /// Handler for NonQuery statements that stores the affected-row count as the reader's return
    /// data.
    /// </summary>
    public static void ReadNbModifDataTraitment(SQLDirectReader Reader, SQLReaderResult ReaderResult)
    {
        Reader.ContextReturnData = ReaderResult.SqlNbRowAltered;
    }

    /// <summary>
    /// Leaves the first column of the last row in ContextReturnData; with no rows the previous
    /// value stays.
    /// </summary>
    public static void ReadScalarDataTraitment(SQLDirectReader Reader, SQLReaderResult ReaderResult)
    {
        while (ReaderResult.DataReader.Read())
        {
            Reader.ContextReturnData = ReaderResult.DataReader.GetValue(0);
        }
    }

    /// <summary>
    /// Appends the first column of each row to a list, chosen in order of preference: a list
    /// already in ContextReturnData, a list passed as the first Execute argument, or a new list
    /// stored as return data. Across several queries the same list keeps growing. When the caller's
    /// list from ContextDatas is used, ContextReturnData is left untouched.
    /// </summary>
    public static void ReadScalarListStringDataTraitment(SQLDirectReader Reader, SQLReaderResult ReaderResult)
    {
        List<string> results = Reader.ContextReturnData as List<string>;
        if (results == null)
        {
            results = Reader.ContextDatas[0] as List<string>;
        }

        if (results == null)
        {
            results = new List<string>();
            Reader.ContextReturnData = results;
        }

        while (ReaderResult.DataReader.Read())
        {
            results.Add(ReaderResult.DataReader.GetString(0));
        }
    }

    /// <summary>
    /// Unlike the list variant, replaces the return data with a fresh string array each time, so
    /// with several queries only the last query's rows remain.
    /// </summary>
    public static void ReadNoListDataTraitment(SQLDirectReader Reader, SQLReaderResult ReaderResult)
    {
        List<string> results = new List<string>();
        while (ReaderResult.DataReader.Read())
        {
            results.Add(ReaderResult.DataReader.GetString(0));
        }

        Reader.ContextReturnData = results.ToArray();
    }

    public override void Execute(ProgressTraitment Traitment, params object[] Donnees)
    {
        // Data arguments replace ContextData only when some are given, so an earlier context
        // survives a call with none.
        if (Donnees.Length != 0)
        {
            ContextData = Donnees;
        }

        if (Traitment != null)
        {
            try
            {
                // Unregister sits in finally so the reader is detached from Traitment even when a
                // query throws.
                Traitment.Register(this);
                Execute();
            }
            finally
            {
                Traitment.Unregister(this);
            }

            // Reached only after a normal run; an exception skips forwarding the stats to
            // Traitment.
            Traitment.RecordSQLStats(this.StatsSQLQueries, this.StatsSQLTimeToExecute, this.StatsSQLEllapsedTime);
            return;
        }

        Execute();
    }

    public override void Execute(params object[] Donnees)
    {
        if (Donnees.Length != 0)
        {
            ContextData = Donnees;
        }

        IDbConnection sqlConnection = null;
        // A fixed connection wins over the pool; only a pooled connection is given back in the
        // finally block.
        if (_DirectConnection != null)
        {
            sqlConnection = _DirectConnection;
        }
        else
        {
            sqlConnection = _Lieur.GetConnection(this);
        }

        try
        {
            _CurrentSqlConnection = sqlConnection;
            for (int NoQuery = 0; NoQuery < _Queries.Length; NoQuery++)
            {
                // Each query opens a new progress step of three units, matching the three
                // CurrentNbMade increments in TraitmentQuery: before the command, after execution
                // and after the handlers.
                Stats.ChangeToStep(Stats.CurrentStepIndex + 1, 3);
                if (EvDatasTraitement != null)
                {
                    EvDatasTraitement(this);
                }

                // Queries run strictly in array order on the same connection; an exception from
                // one stops the rest and skips RawTraitement.
                TraitmentQuery(sqlConnection, _Queries[NoQuery], NoQuery == _Queries.Length - 1);
            }

            if (RawTraitement != null)
            {
                RawTraitement(this);
            }
        }
        finally
        {
            // Clearing the connection first makes CreateCommand fail once Execute is over, before
            // a pooled connection is handed back.
            _CurrentSqlConnection = null;
            if (_DirectConnection == null)
            {
                _Lieur.Delock(sqlConnection);
            }
        }
    }

    /// <summary>
    /// Runs one statement and routes its failures. Cancellation passes through, a server-side query
    /// cancel ends the statement quietly, and connection-class UEG errors are rethrown unchanged.
    /// Anything else is wrapped in a UEG_Exception carrying the query text.
    /// </summary>
    private void TraitmentQuery(IDbConnection SqlConnection, SQLQuery Query, bool CutProgressWindow)
    {
        try
        {
            Stats.CurrentNbMade++;
            IDbCommand dbCommand = SqlConnection.CreateCommand();
            try
            {
                // Set before the event so that handlers which leave CommandTimeout alone keep
                // _QueryTimeOut.
                dbCommand.CommandTimeout = _QueryTimeOut;

                if (BeforeSQLExecute != null)
                {
                    BeforeSQLExecuteEventArgs e = new BeforeSQLExecuteEventArgs(Query);
                    e.CommandTimeout = _QueryTimeOut;
                    BeforeSQLExecute(this, e);
                    if (e.CancelExecution)
                    {
                        // The finally block below still disposes the command, and the progress
                        // step advances by one unit instead of three.
                        return;
                    }

                    dbCommand.CommandTimeout = e.CommandTimeout;
                }

                Logs.Debug("Requête SQL : {0}", Query.Query);
                dbCommand.CommandText = Query.Query;
                // Published once the text is set, so OnCancel can abort the command from another
                // thread while it executes.
                _CancelableCurrentDbCommand = dbCommand;

                SQLReaderResult sqlResults = null;
                // DBQueryExec covers execution alone, while the total recorded in the finally
                // block also includes handler time; 120 ms of execution plus 30 ms in handlers
                // records 120 and about 150. If execution throws, DBQueryExec stays 0.
                DateTime DBQueryStart = DateTime.UtcNow;
                double DBQueryExec = 0;
                try
                {
                    switch (Query.Type)
                    {
                        case TypeQuery.Query:
                            // Reader results are wrapped in DataVega before reaching handlers;
                            // NonQuery and Scalar pass the raw return value to SQLReaderResult.
                            sqlResults = new SQLReaderResult(Query, new DataVega(dbCommand.ExecuteReader()));
                            break;

                        case TypeQuery.NonQuery:
                            sqlResults = new SQLReaderResult(Query, dbCommand.ExecuteNonQuery());
                            break;

                        case TypeQuery.Scalar:
                            sqlResults = new SQLReaderResult(Query, dbCommand.ExecuteScalar());
                            break;

                        default:
                            // Any other TypeQuery value fails here and, through the general catch
                            // below, ends up wrapped as a UEG_Exception.
                            throw new ArgumentException();
                    }

                    DBQueryExec = (DateTime.UtcNow - DBQueryStart).TotalMilliseconds;

                    // Checked both before and after the handlers, so a cancel requested during
                    // execution or handler work stops the run at the next check.
                    CancelCheck();
                    Stats.CurrentNbMade++;
                    if (DatasTraitment != null)
                    {
                        DatasTraitment(this, sqlResults);
                    }

                    Stats.CurrentNbMade++;
                    CancelCheck();
                }
                finally
                {
                    RecordSQLStats(1, DBQueryExec, (DateTime.UtcNow - DBQueryStart).TotalMilliseconds);
                    if (_CancelableCurrentDbCommand != null)
                    {
                        _CancelableCurrentDbCommand = null;
                    }

                    // Only Query-type results carry a reader; it is closed and disposed even when
                    // a handler throws.
                    if ((sqlResults != null) && (sqlResults.DataReader != null))
                    {
                        sqlResults.DataReader.Close();
                        sqlResults.DataReader.Dispose();
                    }
                }
            }
            finally
            {
                // Runs on every path, including the early return after a veto, so the command is
                // always disposed.
                dbCommand.Parameters.Clear();
                dbCommand.CommandText = "";
                dbCommand.Dispose();
                dbCommand = null;
            }
        }
        catch (CancelException)
        {
            // Cancellation is rethrown untouched so it is not wrapped as a query error.
            throw;
        }
        catch (Exception ex)
        {
            // A cancel requested while the command was failing takes precedence over the query
            // error.
            CancelCheck();
            DbException databaseException = UEG_Exception.ContainsDbError(ex);
            // A server-reported query cancellation ends only this statement, so Execute moves on
            // to the next query.
            if ((databaseException != null) && (databaseException.GetSqlCommonError() == StringSQL.SqlCommonError.Query_Canceled))
            {
                return;
            }

            // Walks the whole inner-exception chain; a UEG_Exception with IdErr at or above the
            // Connexion base anywhere in it makes the original exception propagate unchanged.
            for (Exception Current = ex; Current != null; Current = Current.InnerException)
            {
                if (Current is UEG_Exception && ((UEG_Exception)Current).UError.IdErr >= (int)ErrorSystem.ErrBaseType.Connexion)
                {
                    throw;
                }
            }

            // A socket failure as the inner exception gets an extra UEG_Exception layer with its
            // own code before the common wrapping with the query text.
            if ((ex.InnerException != null) && (ex.InnerException is SocketException))
            {
                throw new UEG_Exception(new UEG_Exception(ex, 33554595), 16777231, Query.Query);
            }

            throw new UEG_Exception(ex, 16777231, Query.Query);
        }

        // Final check so a cancel arriving after the last in-try check still stops Execute before
        // the next query.
        CancelCheck();
    }

    protected override void OnCancel()
    {
        base.OnCancel();
        // The field is read once, so a concurrent reset to null between the check and Cancel
        // cannot cause a null call; errors from Cancel are ignored and the base cancellation
        // stands.
        IDbCommand dbCommand = _CancelableCurrentDbCommand;
        try
        {
            if (dbCommand != null)
            {
                dbCommand.Cancel();
            }
        }
        catch
        {
        }
    }

    public IDbCommand CreateCommand(string Query)
    {
        return CreateCommand(new SQLQuery(0, Query));
    }

    /// <summary>
    /// Works only from handlers running inside Execute, since _CurrentSqlConnection is set only
    /// then. Applies the same timeout and BeforeSQLExecute rules as TraitmentQuery and returns null
    /// when a handler vetoes the query. The command becomes the one OnCancel aborts; the caller
    /// executes and disposes it and should call CloseCommand afterwards.
    /// </summary>
    public IDbCommand CreateCommand(SQLQuery Query)
    {
        IDbConnection sqlConnection = _CurrentSqlConnection;
        if (sqlConnection == null)
        {
            throw new Exception(LoadPack.Translate("La connexion SQL n'a pas été établie"));
        }

        IDbCommand dbCommand = sqlConnection.CreateCommand();
        _CancelableCurrentDbCommand = dbCommand;
        dbCommand.CommandTimeout = _QueryTimeOut;
        if (BeforeSQLExecute != null)
        {
            BeforeSQLExecuteEventArgs e = new BeforeSQLExecuteEventArgs(Query);
            e.CommandTimeout = _QueryTimeOut;
            BeforeSQLExecute(this, e);
            if (e.CancelExecution)
            {
                CloseCommand(dbCommand);
                dbCommand.Dispose();
                return null;
            }

            dbCommand.CommandTimeout = e.CommandTimeout;
        }

        dbCommand.CommandText = Query.Query;
        Logs.Debug("Requête SQL : {0}", Query.Query);
        return dbCommand;
    }

    /// <summary>
    /// Only drops the cancel reference; the Command argument is neither closed nor disposed here.
    /// </summary>
    public void CloseCommand(IDbCommand Command)
    {
        _CancelableCurrentDbCommand = null;
    }

    /// <summary>
    /// Runs a reader query on a pooled connection with no command timeout and checks for
    /// cancellation once execution returns. It then passes the reader to the callback, which must
    /// read all it needs before returning because the reader is disposed right after. The
    /// connection is handed back with Delock even on failure. queryTraitment must not be null,
    /// since its Logs and CancelCheck are used.
    /// </summary>
    public static void QuickSql(
        ProgressTraitment queryTraitment,
        ISqlConnectionsPool sqlPool,
        string sqlQuery,
        QuickSqlCallbackHandler onResultsDo = null)
    {
        IDbConnection sqlConnection = sqlPool.GetConnection(queryTraitment);
        try
        {
            using (IDbCommand dbCommand = sqlConnection.CreateCommand())
            {
                dbCommand.CommandTimeout = 0;
                queryTraitment.Logs.Debug("Requête SQL : {0}", sqlQuery);
                dbCommand.CommandText = sqlQuery;
                using (IDataReader reader = new DataVega(dbCommand.ExecuteReader()))
                {
                    queryTraitment.CancelCheck();
                    if (onResultsDo != null)
                    {
                        onResultsDo(reader);
                    }
                }
            }
        }
        finally
        {
            sqlPool.Delock(sqlConnection);
        }
    }

    /// <summary>
    /// Same flow on a caller-owned connection, which is left open and never released here.
    /// </summary>
    public static void QuickSql(
        ProgressTraitment queryTraitment,
        IDbConnection sqlConnection,
        string sqlQuery,
        QuickSqlCallbackHandler onResultsDo = null)
    {
        using (IDbCommand dbCommand = sqlConnection.CreateCommand())
        {
            dbCommand.CommandTimeout = 0;
            queryTraitment.Logs.Debug("Requête SQL : {0}", sqlQuery);
            dbCommand.CommandText = sqlQuery;
            using (IDataReader reader = new DataVega(dbCommand.ExecuteReader()))
            {
                queryTraitment.CancelCheck();
                if (onResultsDo != null)
                {
                    onResultsDo(reader);
                }
            }
        }
    }

    /// <summary>
    /// Process-wide cache of the server's geqo_threshold, shared by the three Geqo helpers under
    /// _MutexGeqo; 0 means not loaded yet.
    /// </summary>
    static readonly Object _MutexGeqo = new Object();
    public static int Geqo_threshold = 0;

    /// <summary>
    /// Reads the value only while the cache is 0, so later calls on any connection reuse the first
    /// value read.
    /// </summary>
    public static void GetGeqo(ProgressTraitment Source, IDbConnection Connexion)
    {
        lock (_MutexGeqo)
        {
            if (Geqo_threshold == 0)
            {
                SQLDirectReader reader = new SQLDirectReader(Connexion, "SHOW geqo_threshold");

                reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    // With no row the cache stays 0 and the next call queries again.
                    if (SqlDataResult.DataReader.Read())
                    {
                        Geqo_threshold = SqlDataResult.DataReader.GetInt32(0);
                    }
                };

                reader.Execute(Source);
            }
        }
    }


    /// <summary>
    /// Raises the session setting on Connexion to Cpt + 5 when Cpt exceeds the cache: Cpt 15 with a
    /// cache of 12 sends SET geqo_threshold = 20, otherwise nothing is sent. While the cache is
    /// still 0, any positive Cpt triggers the SET, so this relies on GetGeqo having run.
    /// </summary>
    public static void SetGeqo(ProgressTraitment Source, IDbConnection Connexion, int Cpt)
    {
        lock (_MutexGeqo)
        {
            if (Cpt > Geqo_threshold)
            {
                SQLDirectReader reader = new SQLDirectReader(Connexion, string.Format("SET geqo_threshold = {0}", Cpt + 5));

                // If the statement returns a row, its first column replaces the cached value.
                reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    if (SqlDataResult.DataReader.Read())
                    {
                        Geqo_threshold = SqlDataResult.DataReader.GetInt32(0);
                    }
                };

                reader.Execute(Source);
            }
        }
    }


    /// <summary>
    /// Sends the cached value back under the same Cpt test as SetGeqo, so a paired call with Cpt 15
    /// and a cache of 12 restores 12.
    /// </summary>
    public static void RestaureGeqo(ProgressTraitment Source, IDbConnection Connexion, int Cpt)
    {
        lock (_MutexGeqo)
        {
            if (Cpt > Geqo_threshold)
            {
                SQLDirectReader reader = new SQLDirectReader(Connexion, string.Format("SET geqo_threshold = {0}", Geqo_threshold));

                reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    if (SqlDataResult.DataReader.Read())
                    {
                        Geqo_threshold = SqlDataResult.DataReader.GetInt32(0);
                    }
                };

                reader.Execute(Source);
            }
        }
    }
}
