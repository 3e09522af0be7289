/*
 * Exercises the SQL access layer against the test database that TestDatabase.NewPool connects to.
 * SQLDirectReader runs non-queries, selects and scalars through a SqlConnectionsPool and hands
 * results either to a handler attached to DatasTraitment or to a callback. Connections taken from
 * the pool by hand are given back with Delock or Close, and NbUsedConnections is read afterwards
 * to check that nothing stayed borrowed. AutoSqlQuery turns the attributes on the nested Magasin
 * and Ventes classes into a SELECT statement and a primary key list, then fills objects from the
 * rows read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using logger;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using TemplateObjet;
using Xunit;

namespace Vega.Tests
{
    public class RepGestionSQLTests
    {
        [Fact]
        public void PoolRunsQueryNonQueryAndScalar()
        {
            SqlConnectionsPool pool = TestDatabase.NewPool();
            // Rows coded with a T prefix are deleted first, so the counts below hold even if an
            // earlier run left rows behind.
            TestDatabase.Exec(pool, "DELETE FROM magasin WHERE code_magasin LIKE 'T%'");

            SQLDirectReader insert = new SQLDirectReader(pool, new[] { new SQLQuery(1, TypeQuery.NonQuery, "INSERT INTO magasin (code_magasin, nom) VALUES ('T1', 'Lyon'), ('T2', 'Nice')") });
            // ReadNbModifDataTraitment stores the affected row count in ContextReturnData. One
            // INSERT with two value tuples gives 2.
            insert.DatasTraitment += SQLDirectReader.ReadNbModifDataTraitment;
            insert.Execute(new ProgressTraitment());
            Assert.Equal(2, insert.ContextReturnData);

            SQLDirectReader select = new SQLDirectReader(pool, "SELECT nom FROM magasin WHERE code_magasin LIKE 'T%' ORDER BY code_magasin");
            // ReadNoListDataTraitment returns the selected column as a string array. Ordering by
            // code gives T1 then T2, so the array is Lyon then Nice.
            select.DatasTraitment += SQLDirectReader.ReadNoListDataTraitment;
            select.Execute(new ProgressTraitment());
            Assert.Equal(new[] { "Lyon", "Nice" }, (string[])select.ContextReturnData);

            // Convert.ToInt64 lets the comparison hold whatever numeric type Scalar returns for
            // count(*).
            Assert.Equal(2L, Convert.ToInt64(SQLDirectReader.Scalar(new ProgressTraitment(), pool, "SELECT count(*) FROM magasin WHERE code_magasin LIKE 'T%'")));
            // Zero used connections after Execute and Scalar shows that each of them handed its
            // connection back to the pool.
            Assert.Equal(0, pool.NbUsedConnections);

            // A query on a missing table surfaces as a UEG_Exception with a fixed error
            // identifier. The following assertion checks that the connection was released even
            // though the query failed.
            UEG_Exception error = Assert.Throws<UEG_Exception>(() => new SQLDirectReader(pool, "SELECT * FROM table_absente").Execute(new ProgressTraitment()));
            Assert.Equal(16777231, error.UError.IdErr);
            Assert.Equal(0, pool.NbUsedConnections);
        }

        [Fact]
        public void ClosedConnectionLeavesThePool()
        {
            SqlConnectionsPool pool = TestDatabase.NewPool();
            IDbConnection connection = pool.GetConnection(new ProgressTraitment());
            // A connection closed through the pool is dropped from it rather than returned, so
            // neither the active count nor the used count keeps it.
            pool.Close(connection);
            Assert.Equal(0, pool.NbActiveConnections);
            Assert.Equal(0, pool.NbUsedConnections);
        }

        [Fact]
        public void InternalDataDefaultThenSet()
        {
            SqlConnectionsPool pool = TestDatabase.NewPool();
            TestDatabase.Exec(pool, "DELETE FROM internaldatas WHERE data_name = 'LAST_SYNC'");
            // This connection is borrowed by hand, so the finally block must Delock it, or the
            // pool would keep counting it as used.
            IDbConnection connection = pool.GetConnection(new ProgressTraitment());
            try
            {
                ProgressTraitment pt = new ProgressTraitment();
                // With no LAST_SYNC row, GetInternalDataValue returns the supplied default. The
                // next line shows that it also writes that default into internaldatas.
                Assert.Equal("jamais", pool.GetInternalDataValue(pt, connection, SqlConnectionsPool.InternalDataTypes.LastSyncBDD, "jamais"));
                Assert.Equal("jamais", SQLDirectReader.Scalar(pt, connection, "SELECT data_value FROM internaldatas WHERE data_name = 'LAST_SYNC'"));
                // The value contains a quote, so the round trip checks that it is stored and read
                // back unchanged.
                pool.SetInternalDataValue(pt, connection, SqlConnectionsPool.InternalDataTypes.LastSyncBDD, "l'hier");
                Assert.Equal("l'hier", pool.GetInternalDataValue(pt, connection, SqlConnectionsPool.InternalDataTypes.LastSyncBDD, "jamais"));
            }
            finally
            {
                pool.Delock(connection);
            }
        }

        [Fact]
        public void QueriesForWhereSplitALargeList()
        {
            // Each of the 3000 keys contains a quote, which must come out doubled inside the IN
            // list. Splitting this many keys must give more than one query.
            SQLQuery[] queries = SQLQuery.GetQueriesForWhere("SELECT * FROM magasin WHERE {0}", "no_magasin", Enumerable.Range(0, 3000).Select(i => (object)("M'" + i)));
            Assert.True(queries.Length > 1);
            Assert.All(queries, q => Assert.StartsWith("SELECT * FROM magasin WHERE no_magasin IN ('M''", q.Query));
            // Each value adds one comma-separated item to its query, so the sum over all queries
            // must give back 3000 and the split loses no key.
            Assert.Equal(3000, queries.Sum(q => q.Query.Split(',').Length));
            // An empty key list yields no query at all, rather than a query with an empty IN list.
            Assert.Empty(SQLQuery.GetQueriesForWhere("SELECT 1 WHERE {0}", "x", new object[0]));
        }

        [Fact]
        public void DirectConnectionServesInsideATransactionAndGeqoRoundTrips()
        {
            SqlConnectionsPool pool = TestDatabase.NewPool();
            IDbConnection connection = pool.GetConnection(new ProgressTraitment());
            try
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    // SqlDirectConnection wraps the connection already borrowed, so the reader
                    // runs on it inside its open transaction. That is why the count in the same
                    // block sees the uncommitted insert, and the count after the rollback sees
                    // none.
                    SqlDirectConnection direct = new SqlDirectConnection(pool, connection);
                    new SQLDirectReader(direct, TypeQuery.NonQuery, "INSERT INTO magasin (code_magasin) VALUES ('TX')").Execute(new ProgressTraitment());
                    Assert.Equal(1L, Convert.ToInt64(SQLDirectReader.Scalar(new ProgressTraitment(), direct, "SELECT count(*) FROM magasin WHERE code_magasin = 'TX'")));
                    transaction.Rollback();
                }
                Assert.Equal(0L, Convert.ToInt64(SQLDirectReader.Scalar(new ProgressTraitment(), connection, "SELECT count(*) FROM magasin WHERE code_magasin = 'TX'")));

                ProgressTraitment pt = new ProgressTraitment();
                // GetGeqo reads the current geqo_threshold into the static Geqo_threshold field,
                // which the next line copies.
                SQLDirectReader.GetGeqo(pt, connection);
                int geqo = SQLDirectReader.Geqo_threshold;
                Assert.True(geqo > 1);
                SQLDirectReader.SetGeqo(pt, connection, geqo + 10);
                // The test expects SHOW to report five above the value given to SetGeqo.
                // RestaureGeqo with that same value must then bring back the setting read at the
                // start.
                Assert.Equal((geqo + 15).ToString(), SQLDirectReader.Scalar(pt, connection, "SHOW geqo_threshold"));
                SQLDirectReader.RestaureGeqo(pt, connection, geqo + 10);
                Assert.Equal(geqo.ToString(), SQLDirectReader.Scalar(pt, connection, "SHOW geqo_threshold"));
            }
            finally
            {
                pool.Delock(connection);
            }
        }

        public class Magasin : IAutoSql
        {
            [AutoSql(Field = "{magasin}.code_magasin", PK = true)]
            public string No { get; set; }

            [AutoSql(Field = "upper(@Nom)")]
            public string NomMajuscule { get; set; }

            [AutoSql(Field = "{magasin}.nom")]
            public string Nom;
        }

        [Fact]
        public void AutoSqlQueryBuildsSelectAndFillsObjects()
        {
            SqlConnectionsPool pool = TestDatabase.NewPool();
            TestDatabase.Exec(pool, "DELETE FROM magasin WHERE code_magasin LIKE 'A%'; INSERT INTO magasin (code_magasin, nom) VALUES ('A1', 'Brest')");
            // The source 'magasin AS m' supplies the alias m, and the p_ prefix goes before each
            // member name to form the column aliases, as the expected SQL shows.
            AutoSqlQuery<Magasin> query = new AutoSqlQuery<Magasin>("magasin AS m", "{magasin}.code_magasin LIKE 'A%'", prefix: "p_");
            string sql = query.BuildQuery();
            Assert.Equal("SELECT m.code_magasin AS p_No, upper(m.nom) AS p_NomMajuscule, m.nom AS p_Nom FROM magasin AS m WHERE m.code_magasin LIKE 'A%'", sql);
            Assert.Equal(new[] { "No" }, query.PrimaryKey);

            List<Magasin> rows = new List<Magasin>();
            // Fetch maps the prefixed columns of the current row onto a new Magasin, including the
            // public field Nom and the computed NomMajuscule.
            SQLDirectReader.QuickSql(new ProgressTraitment(), pool, sql, reader => { while (reader.Read()) rows.Add(query.Fetch(reader)); });
            Magasin row = Assert.Single(rows);
            Assert.Equal("A1", row.No);
            Assert.Equal("BREST", row.NomMajuscule);
            Assert.Equal("Brest", row.Nom);
        }

        public class Ventes : IAutoSql
        {
            [AutoSql(Field = "count(*)", Aggregate = true)]
            public long Nombre { get; set; }

            [AutoSql(Field = "{magasin}.code_magasin", PK = true)]
            public string No { get; set; }
        }

        [Fact]
        public void AutoSqlQueryKeyDeclaredAfterAnAggregate()
        {
            // The key must still be found when the first member is an aggregate, so PrimaryKey
            // lists only No.
            AutoSqlQuery<Ventes> query = new AutoSqlQuery<Ventes>("magasin AS m");
            Assert.Equal(new[] { "No" }, query.PrimaryKey);
        }
    }
}
