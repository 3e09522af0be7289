/*
 * Builds a snapshot of the PostgreSQL operations queue: row count, count of rows flagged in error,
 * and on-disk size. RefreshQueueStats runs two queries in turn on the caller's connection inside a
 * logged step of the given traitment, and each query's reader callback writes into the new
 * CacheOperationStats.
 */
using System;
using System.Data;
using TemplateObjet;
using RepGestionSQL;

namespace RepGestionBase
{
    /// <summary>
    /// Statistiques
    /// </summary>
    public class CacheOperationStats
    {
        /// <summary>
        /// Taile de la queue
        /// </summary>
        public double Size;
        /// <summary>
        /// Nombre d'élément en queue
        /// </summary>
        public int Nb;
        /// <summary>
        /// Nombre d'élément en queue en erreur
        /// </summary>
        public int NbErr;

        public static CacheOperationStats RefreshQueueStats(ReplicationDaemon ParentDaemon, ProgressTraitment InterrogationTraitment, IDbConnection SqlConnection)
        {
            CacheOperationStats newCache = new CacheOperationStats();

            using (InterrogationTraitment.Logs.Do("Collection statistiques sur la queue des travaux..."))
            {
                try
                {
                    // One pass gives both counts: the bitwise AND keeps only rows whose flag has
                    // the OpeInError bit set, so 10 rows with 3 flagged yields Nb 10 and NbErr 3.
                    SQLDirectReader ReqCptAll = new SQLDirectReader(SqlConnection, "SELECT COUNT(*), SUM(CASE WHEN (flag&" + Convert.ToInt32(OperationFlag.OpeInError).ToString() + ") <> 0 THEN 1 ELSE 0 END) FROM operations");
                    ReqCptAll.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            newCache.Nb = SqlDataResult.DataReader.GetInt32(0);
                            // SUM over zero rows returns NULL while COUNT returns 0, so an empty
                            // queue gives NbErr 0 instead of a read failure.
                            newCache.NbErr = SqlDataResult.DataReader.IsDBNull(1) ? 0 : SqlDataResult.DataReader.GetInt32(1);
                        }
                    };
                    ReqCptAll.ContextReturnData = null;
                    ReqCptAll.Execute(InterrogationTraitment);

                    // pg_total_relation_size counts the table plus its indexes and TOAST data, in
                    // bytes.
                    SQLDirectReader ReqCacheSize = new SQLDirectReader(SqlConnection, "SELECT pg_total_relation_size('operations')");
                    ReqCacheSize.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            // The 64-bit byte count is widened to double on assignment.
                            newCache.Size = SqlDataResult.DataReader.GetInt64(0);
                        }
                    };
                    ReqCacheSize.Execute(InterrogationTraitment);
                }
                catch
                {
                    throw;
                }
            }
            return newCache;
        }
    }
}
