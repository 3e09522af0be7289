/*
 * Wraps another IDataReader and forwards every member to it. Its typed getters first turn DBNull
 * into null, then convert with the invariant culture, so a NULL reads as "", zero, false, '\0' or
 * DateTime.MinValue, and columns stored as text can be read as numbers. GetValue, GetValues and
 * the indexers pass DBNull through unchanged, and IsDBNull still reports NULLs.
 */
using System;
using System.Data;
using System.Globalization;

namespace RepCommon
{
    /// <summary>
    /// Lecteur de résultats qui convertit à la demande : "" pour une chaîne NULL, nombres depuis du texte
    /// </summary>
    public class DataVega : IDataReader
    {
        /// <summary>
        /// Close and Dispose are forwarded to this reader.
        /// </summary>
        private readonly IDataReader _Reader;

        public DataVega(IDataReader reader)
        {
            _Reader = reader;
        }

        /// <summary>
        /// Every typed getter relies on this single DBNull-to-null mapping.
        /// </summary>
        private object Value(int i)
        {
            object value = _Reader.GetValue(i);
            return value is DBNull ? null : value;
        }

        /// <summary>
        /// NULL gives "".
        /// </summary>
        public string GetString(int i) => Convert.ToString(Value(i), CultureInfo.InvariantCulture) ?? "";
        /// <summary>
        /// The text "42" gives 42, and NULL gives 0.
        /// </summary>
        public int GetInt32(int i) => Convert.ToInt32(Value(i) ?? 0, CultureInfo.InvariantCulture);
        public long GetInt64(int i) => Convert.ToInt64(Value(i) ?? 0, CultureInfo.InvariantCulture);
        public short GetInt16(int i) => Convert.ToInt16(Value(i) ?? 0, CultureInfo.InvariantCulture);
        /// <summary>
        /// The invariant culture reads the text "12.50" as 12.50 whatever the workstation's decimal
        /// separator.
        /// </summary>
        public decimal GetDecimal(int i) => Convert.ToDecimal(Value(i) ?? 0, CultureInfo.InvariantCulture);
        public double GetDouble(int i) => Convert.ToDouble(Value(i) ?? 0, CultureInfo.InvariantCulture);
        public float GetFloat(int i) => Convert.ToSingle(Value(i) ?? 0, CultureInfo.InvariantCulture);
        public bool GetBoolean(int i) => Convert.ToBoolean(Value(i) ?? false, CultureInfo.InvariantCulture);
        public byte GetByte(int i) => Convert.ToByte(Value(i) ?? 0, CultureInfo.InvariantCulture);
        /// <summary>
        /// Returns the first character, or '\0' for NULL or empty text.
        /// </summary>
        public char GetChar(int i) => GetString(i).Length > 0 ? GetString(i)[0] : '\0';
        public DateTime GetDateTime(int i) => Convert.ToDateTime(Value(i) ?? DateTime.MinValue, CultureInfo.InvariantCulture);
        /// <summary>
        /// A Guid value is returned as it is; anything else is parsed from its text.
        /// </summary>
        public Guid GetGuid(int i) => Value(i) is Guid g ? g : new Guid(GetString(i));
        /// <summary>
        /// Unlike the typed getters, the raw value keeps DBNull.
        /// </summary>
        public object GetValue(int i) => _Reader.GetValue(i);
        public int GetValues(object[] values) => _Reader.GetValues(values);
        public bool IsDBNull(int i) => _Reader.IsDBNull(i);
        public string GetName(int i) => _Reader.GetName(i);
        public int GetOrdinal(string name) => _Reader.GetOrdinal(name);
        public string GetDataTypeName(int i) => _Reader.GetDataTypeName(i);
        public Type GetFieldType(int i) => _Reader.GetFieldType(i);
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _Reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _Reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        public IDataReader GetData(int i) => _Reader.GetData(i);
        public int FieldCount => _Reader.FieldCount;
        public object this[int i] => _Reader[i];
        public object this[string name] => _Reader[name];
        public int Depth => _Reader.Depth;
        public bool IsClosed => _Reader.IsClosed;
        public int RecordsAffected => _Reader.RecordsAffected;
        public bool Read() => _Reader.Read();
        public bool NextResult() => _Reader.NextResult();
        public DataTable GetSchemaTable() => _Reader.GetSchemaTable();
        public void Close() => _Reader.Close();
        public void Dispose() => _Reader.Dispose();
    }
}
