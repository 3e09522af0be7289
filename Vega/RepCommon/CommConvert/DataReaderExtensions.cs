using System;
using System.Data;
using System.Globalization;

namespace RepCommon.CommConvert
{
    public static class DataReaderExtensions
    {
        /// <summary>
        /// La valeur de la colonne dans le type T (nullable ou non), default(T) pour NULL
        /// </summary>
        public static T GetValueOrDefault<T>(this IDataReader Reader, string Column)
        {
            object value = Reader.GetValue(Reader.GetOrdinal(Column));
            if (value == null || value is DBNull)
                return default(T);
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
