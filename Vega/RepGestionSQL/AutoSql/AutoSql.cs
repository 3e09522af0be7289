/*
 * Reads rows from an IDataReader into objects whose properties or fields carry [AutoSql].
 * MapperCollection builds one ReflectionMapper per IAutoSql type and caches it. Each Map call
 * indexes the reader's column names, then fills every marked member from the column with the same
 * name. A member that is itself IAutoSql is filled from the same row, using columns prefixed with
 * the member name and "__". The macro table holds SQL format strings looked up by name, ignoring
 * case.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// Objet dont les membres marqués [AutoSql] se lisent par AutoSqlQuery
    /// </summary>
    public interface IAutoSql
    {
    }

    /// <summary>
    /// Expression SQL d'un membre d'un objet IAutoSql
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AutoSqlAttribute : Attribute
    {
        public string Field { get; set; }
        public bool PK { get; set; }
        public bool Aggregate { get; set; }
        public string Arg1 { get; set; }

        public AutoSqlAttribute()
        {
        }

        public AutoSqlAttribute(string field)
        {
            Field = field;
        }
    }

    /// <summary>
    /// Macros SQL utilisables dans les champs : @nom(arg1,arg2)
    /// </summary>
    public static class AutoSqlQueryMacros
    {
        /// <summary>
        /// Names are compared ignoring case, so "SUM" and "sum" find the same format; {0} and {1}
        /// receive the macro's arguments.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _Macros = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static AutoSqlQueryMacros()
        {
            _Macros["coalesce"] = "coalesce({0}, {1})";
            // The coalesce turns a sum over no rows, which SQL returns as NULL, into 0.
            _Macros["sum"] = "coalesce(sum({0}), 0)";
        }

        public static void Set(string macroName, string format)
        {
            // This replaces any existing format, including the two built-in ones.
            _Macros[macroName] = format;
        }

        public static string TryGet(string macroName)
        {
            return _Macros.TryGetValue(macroName, out string format) ? format : null;
        }
    }

    /// <summary>
    /// Lecteurs de lignes des objets IAutoSql
    /// </summary>
    public static class MapperCollection
    {
        private static readonly ConcurrentDictionary<Type, object> _Mappers = new ConcurrentDictionary<Type, object>();

        public static object GetMapper(Type type)
        {
            if (!typeof(IAutoSql).IsAssignableFrom(type))
                return null;
            // A type that is not IAutoSql gets null and is not cached; any other type gets one
            // mapper, created on first request and shared after that.
            return _Mappers.GetOrAdd(type, t => Activator.CreateInstance(typeof(ReflectionMapper<>).MakeGenericType(t)));
        }

        private class ReflectionMapper<T> : AutoSqlIMapper<T> where T : IAutoSql
        {
            public T Map(IDataReader reader, string prefix)
            {
                // Activator.CreateInstance<T> requires a public parameterless constructor.
                T obj = Activator.CreateInstance<T>();
                Map(obj, reader, prefix);
                return obj;
            }

            public void Map(T obj, IDataReader reader, string prefix)
            {
                Fill(obj, reader, prefix, Columns(reader));
            }

            private static Dictionary<string, int> Columns(IDataReader reader)
            {
                // If a column name appears twice, the later index wins, because the later column
                // overwrites the entry.
                Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                    columns[reader.GetName(i)] = i;
                return columns;
            }

            private static void Fill(object obj, IDataReader reader, string prefix, Dictionary<string, int> columns)
            {
                // GetMembers returns only public members, and any member without [AutoSql] is
                // skipped.
                foreach (MemberInfo member in obj.GetType().GetMembers())
                {
                    if (member.GetCustomAttribute(typeof(AutoSqlAttribute)) == null || !(member is PropertyInfo || member is FieldInfo))
                        continue;
                    Type type = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
                    object value;
                    // The nested object is always created, even when none of its columns exist.
                    // For example, a member Adresse containing Ville reads the column
                    // "Adresse__Ville".
                    if (typeof(IAutoSql).IsAssignableFrom(type))
                    {
                        value = Activator.CreateInstance(type);
                        Fill(value, reader, prefix + member.Name + "__", columns);
                    }
                    else if (columns.TryGetValue(prefix + member.Name, out int i))
                    {
                        value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        Type target = Nullable.GetUnderlyingType(type) ?? type;
                        // Nullable members convert to their underlying type. An Int64 column going
                        // into an int member goes through Convert.ChangeType, and an integer going
                        // into an enum goes through Enum.ToObject.
                        if (value != null && !target.IsInstanceOfType(value))
                            value = target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                        // A NULL column gives the type's default value, such as 0 or false, for a
                        // non-nullable value type.
                        if (value == null && type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                            value = Activator.CreateInstance(type);
                    }
                    else
                        continue;
                    // A member with no matching column was skipped by the continue above, so it
                    // keeps the value set by its constructor.
                    if (member is PropertyInfo prop)
                        prop.SetValue(obj, value);
                    else
                        ((FieldInfo)member).SetValue(obj, value);
                }
                (obj as IAutoSqlFillExt)?.PostFill();
            }
        }
    }
}
