/*
 * Presents one already-open connection as an ISqlConnectionsPool, so pool-based code such as
 * SQLDirectReader runs on that single connection. Each GetConnection call returns the same
 * connection and Delock does nothing, so the connection is never released or closed through this
 * wrapper. Schema, base type, lock state and closing are delegated to the wrapped pooler.
 */
using System.Collections.Generic;
using System.Data;
using logger;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL;

public class SqlDirectConnection : ISqlConnectionsPool, ISqlConnectionsPoolPrimaire
{
    private readonly List<SqlConnectionsPool.SqlConnection> _ConnectionsAll = new List<SqlConnectionsPool.SqlConnection>();

    private readonly ISqlConnectionsPool _BasePooler;
    private readonly IDbConnection _SqlConnection;
    private readonly Dictionary<IDbConnection, SqlConnectionsPool.SqlConnection> _DbConnection2SqlConnection = new Dictionary<IDbConnection, SqlConnectionsPool.SqlConnection>();

    public InfoTables BaseSchema
    {
        get => _BasePooler.BaseSchema;
    }

    public ISqlConnectionsPool BasePooler
    {
        get { return _BasePooler; }
    }

    public int ExclusiveLockProgress
    {
        get { return _BasePooler.ExclusiveLockProgress; }
    }

    public SqlMaintenanceOperation ExclusiveLockReason
    {
        get { return _BasePooler.ExclusiveLockReason; }
    }

    public StringSQL.BaseType TypeBase
    {
        get => _BasePooler.TypeBase;
    }

    public SqlDirectConnection(ISqlConnectionsPool Pooler, IDbConnection SqlConnection)
    {
        _BasePooler = Pooler;
        _SqlConnection = SqlConnection;
    }

    public IDbConnection GetConnection(ProgressTraitment ConnectTraitment)
    {
        // The -1 timeout is ignored by the overload, which returns _SqlConnection as is; the
        // exception fires only when the wrapper was built with a null connection.
        IDbConnection sqlConnection = GetConnection(ConnectTraitment, -1);
        if (sqlConnection == null)
        {
            throw new UEG_Exception(16777252);
        }

        return sqlConnection;
    }

    public IDbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut)
    {
        return _SqlConnection;
    }

    /// <summary>
    /// Leaves the connection open, so callers that Delock after each use keep sharing it.
    /// </summary>
    public void Delock(IDbConnection Connection)
    {
    }

    public void CloseConnections(ProgressTraitment closeTraitment)
    {
        _BasePooler.CloseConnections(closeTraitment);
    }

    public void Close(IDbConnection SqlConnection)
    {
        _BasePooler.Close(SqlConnection);
    }

    /// <summary>
    /// Looks up the pool wrapper under the _ConnectionsAll lock but calls it outside the lock;
    /// connections with no entry in the map are ignored.
    /// </summary>
    public void SetOptimisation(IDbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
    {
        SqlConnectionsPool.SqlConnection sqlConnection = null;
        lock (_ConnectionsAll)
        {
            if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
            {
                sqlConnection = _DbConnection2SqlConnection[SqlConnection];
            }
        }

        if (sqlConnection != null)
        {
            sqlConnection.SetOptimisation(geqo_threshold, join_collapse_limit, from_collapse_limit);
        }
    }

    public void RestaureOptimisation(IDbConnection SqlConnection)
    {
        // Same lookup as SetOptimisation; unmapped connections are ignored.
        SqlConnectionsPool.SqlConnection sqlConnection = null;
        lock (_ConnectionsAll)
        {
            if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
            {
                sqlConnection = _DbConnection2SqlConnection[SqlConnection];
            }
        }

        if (sqlConnection != null)
        {
            sqlConnection.RestaureOptimisation();
        }
    }
}
