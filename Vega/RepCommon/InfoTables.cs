/*
 * Reads the column catalogue of the connected database's current schema into a case-insensitive
 * map of tables, each holding a case-insensitive map of its columns with their type name and
 * maximum length. GetShema runs one query, creates a table's entry the first time its name appears
 * and fills its columns in declaration order. ReturnObject on either level gives null for an
 * unknown name instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RepCommon
{
    /// <summary>
    /// Description d'une colonne : nom, type PostgreSQL et taille (-1 = sans limite)
    /// </summary>
    public class DescriptionChamp
    {
        public string Nom { get; set; }
        public string TypeChamp { get; set; }
        public int Taille { get; set; }
    }

    /// <summary>
    /// Schéma d'une table
    /// </summary>
    public class InfoTable
    {
        public class ChampsCollection : Dictionary<string, DescriptionChamp>
        {
            /// <summary>
            /// Column names match regardless of case, so "No_Code" and "no_code" find the same
            /// entry.
            /// </summary>
            public ChampsCollection() : base(StringComparer.OrdinalIgnoreCase)
            {
            }

            public DescriptionChamp ReturnObject(string column)
            {
                return TryGetValue(column, out DescriptionChamp champ) ? champ : null;
            }
        }

        public string Table { get; set; }
        public ChampsCollection Champs { get; } = new ChampsCollection();
    }

    /// <summary>
    /// Schéma de la base connectée, lu dans le catalogue
    /// </summary>
    public class InfoTables : Dictionary<string, InfoTable>
    {
        public InfoTables() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public InfoTable ReturnObject(string tableName)
        {
            // A null name is replaced before the lookup because TryGetValue throws on a null key.
            return TryGetValue(tableName ?? "", out InfoTable table) ? table : null;
        }

        public static InfoTables GetShema(IDbConnection connection)
        {
            InfoTables tables = new InfoTables();
            using (IDbCommand command = connection.CreateCommand())
            {
                // coalesce turns a missing character_maximum_length into -1, the "no limit" value
                // of Taille. The ORDER BY keeps each table's rows together and its columns in
                // ordinal_position order.
                command.CommandText = "SELECT table_name, column_name, udt_name, coalesce(character_maximum_length, -1) FROM information_schema.columns WHERE table_schema = current_schema() ORDER BY table_name, ordinal_position";
                using (IDataReader reader = new DataVega(command.ExecuteReader()))
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        // The first row of a table creates its entry, and later rows reuse it.
                        if (!tables.TryGetValue(name, out InfoTable table))
                            tables.Add(name, table = new InfoTable { Table = name });
                        // The indexer is used rather than Add, so a repeated column name replaces
                        // the earlier entry instead of throwing.
                        table.Champs[reader.GetString(1)] = new DescriptionChamp { Nom = reader.GetString(1), TypeChamp = reader.GetString(2), Taille = reader.GetInt32(3) };
                    }
                }
            }
            return tables;
        }
    }
}
