using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using NetworkLayer.Utilitaires;
using Npgsql;

namespace RepCommon
{
    /// <summary>
    /// Connexions et textes SQL
    /// </summary>
    public static class StringSQL
    {
        public enum BaseType
        {
            PostgreSQL
        }

        public enum SqlCommonError
        {
            Other,
            TableNotFound,
            Query_Canceled
        }

        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Le seul moteur de Vega est PostgreSQL
        /// </summary>
        public static BaseType GetConnectionType(VNWURL url)
        {
            return BaseType.PostgreSQL;
        }

        /// <summary>
        /// Une nouvelle connexion, non ouverte, vers la base de l'adresse
        /// </summary>
        public static IDbConnection CreateConnection(VNWURL url)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder
            {
                Host = url.Host,
                Username = url.User,
                Password = url.Password,
                Database = url.Path,
                Pooling = false
            };
            if (url.Port > 0)
                builder.Port = url.Port;
            return new NpgsqlConnection(builder.ConnectionString);
        }

        public static SqlCommonError GetSqlCommonError(this DbException e)
        {
            switch ((e as PostgresException)?.SqlState)
            {
                case PostgresErrorCodes.UndefinedTable:
                    return SqlCommonError.TableNotFound;
                case PostgresErrorCodes.QueryCanceled:
                    return SqlCommonError.Query_Canceled;
                default:
                    return SqlCommonError.Other;
            }
        }

        /// <summary>
        /// Échappe une valeur pour l'écrire entre apostrophes
        /// </summary>
        public static string AddSlash(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        public static string FormatSQLDateTime(DateTime d)
        {
            return d.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime FromSQLDateTime(string s)
        {
            return DateTime.ParseExact(s, DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string FormatSQLDecimal(decimal d)
        {
            return d.ToString(CultureInfo.InvariantCulture);
        }

        public static string FormatSQLDouble(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string FormatSQLDate(DateTime d)
        {
            return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string FormatSQLTime(TimeSpan t)
        {
            return t.ToString("c", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Littéral de tableau PostgreSQL : {1,2,3}
        /// </summary>
        public static string FormatSQLNumericArray(Array values)
        {
            List<string> items = new List<string>();
            foreach (object value in values)
                items.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
            return "'{" + string.Join(",", items) + "}'";
        }

        /// <summary>
        /// Corps d'une liste IN(...) : 'a','b' ; NULL pour une liste vide, qui ne retient rien
        /// </summary>
        public static string GenerationIN(List<string> values)
        {
            if (values == null || values.Count == 0)
                return "NULL";
            List<string> items = new List<string>();
            foreach (string value in values)
                items.Add("'" + AddSlash(value) + "'");
            return string.Join(",", items);
        }

        /// <summary>
        /// Corps d'une liste IN(...) de nombres : 1,2 ; NULL pour une liste vide
        /// </summary>
        public static string GenerationIN(List<long> values)
        {
            return values == null || values.Count == 0 ? "NULL" : string.Join(",", values);
        }

        /// <summary>
        /// Le nombre de virgules hors parenthèses d'une liste de colonnes
        /// </summary>
        public static int AnalytiqueVirgule(string Liste)
        {
            int niveau = 0, virgules = 0;
            foreach (char c in Liste ?? "")
            {
                if (c == '(')
                    niveau++;
                else if (c == ')')
                    niveau--;
                else if (c == ',' && niveau == 0)
                    virgules++;
            }
            return virgules;
        }
    }

    /// <summary>
    /// Raison d'un accès exclusif à la base
    /// </summary>
    public enum SqlMaintenanceOperation
    {
        None,
        Backup,
        Restore,
        Upgrade
    }
}
