using System;
using System.Collections.Generic;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace RepGestionBase
{
    /// <summary>
    /// Une ligne lue par RowReader : ses trois premières colonnes en entiers (0 pour NULL)
    /// </summary>
    public class SqlRow
    {
        public long[] Rec { get; } = new long[3];
    }

    public abstract partial class ContexteMetier
    {
        /// <summary>
        /// La première colonne de chaque ligne
        /// </summary>
        public List<long> SqlQueryListInt64(string Sql)
        {
            return SQLReaderInt64(new List<long>(), Sql);
        }

        /// <summary>
        /// La première colonne de la première ligne, 0 sans ligne
        /// </summary>
        public long SqlQueryInt64(string Sql)
        {
            object value = SQLReader(Sql);
            return value == null ? 0 : Convert.ToInt64(value);
        }

        /// <summary>
        /// La première colonne de la première ligne, -1 sans ligne
        /// </summary>
        public long SQLReadInt64Opt(string Sql)
        {
            object value = SQLReader(Sql);
            return value == null ? -1 : Convert.ToInt64(value);
        }

        /// <summary>
        /// Exécute une requête sans résultat
        /// </summary>
        public void SQLCmd(string Sql)
        {
            new SQLDirectReader(Pool, TypeQuery.NonQuery, Sql).Execute(ProgressTraitment);
        }

        /// <summary>
        /// Ouvre une transaction SQL sur ce contexte, jusqu'au Commit ou au RollBack
        /// </summary>
        public void BeginTrans()
        {
            Transaction(false);
        }

        /// <summary>
        /// Appelle PerRow pour chaque ligne, ses colonnes (de types T1, T2, T3) lues en entiers
        /// </summary>
        public void RowReader<T1, T2, T3>(string Sql, Action<SqlRow> PerRow)
        {
            SQLReader(Sql, result =>
            {
                SqlRow row = new SqlRow();
                for (int i = 0; i < 3; i++)
                    row.Rec[i] = result.DataReader.GetInt64(i);
                PerRow(row);
            });
        }

        /// <summary>
        /// Envoie les instructions par paquets de NbParEnvoi ; rien sans instruction
        /// </summary>
        public NoReturns SendToReplicateur(int NbParEnvoi, Instructions Instructions, RepPriorities RepPriorities, JobTypes JobTypes, string[] No_Magasins = null, bool Differee = false)
        {
            NoReturns result = new NoReturns();
            for (int i = 0; Instructions != null && i < Instructions.Count; i += NbParEnvoi)
            {
                Instructions paquet = new Instructions();
                paquet.AddRange(Instructions.GetRange(i, Math.Min(NbParEnvoi, Instructions.Count - i)));
                result.Add(SendToReplicateur(paquet, RepPriorities, JobTypes, No_Magasins, Differee));
            }
            return result;
        }
    }
}
