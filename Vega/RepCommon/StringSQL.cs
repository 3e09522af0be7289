using System;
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
