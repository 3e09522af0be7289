/*
 * Generates SQL SELECT statements for an IAutoSql type T and maps the resulting rows back to T.
 * The static constructor runs once per T and builds state that every instance for that T shares.
 * It collects members marked with AutoSqlAttribute, expands the @ macros in their SQL until no
 * more change, chooses the key columns and looks up the row mapper. Each instance records the
 * table aliases found in its FROM text, lists every column as "Field AS prefix+key", and assembles
 * the clauses in BuildQuery. ResolveQuery then expands tags and "{table}" placeholders. Fetch and
 * Fill pass the instance prefix to the mapper so that it reads the same column aliases that the
 * SELECT produced.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.Text;

namespace RepGestionSQL.AutoSql
{
    public class AutoSqlQuery<T> where T : IAutoSql
    {
        /// <summary>
        /// Maps a lowercased table name to its alias. For example, FROM "Clients c" gives
        /// clients→c, so ResolveQuery turns "{clients}.nom" into "c.nom".
        /// </summary>
        private Dictionary<string, string> _Aliases = new Dictionary<string, string>();

        static private AutoSqlIMapper<T> _Mapper;
        static private string[] _PrimaryKey;

        /// <summary>
        /// Keyed by member name, with nested members keyed as "Parent__Child". Each Field holds
        /// that member's SQL expression after macro expansion.
        /// </summary>
        static Dictionary<string, AutoSqlAttribute> _Attributes;
        static private bool _HaveAggregate = false;

        public string[] PrimaryKey { get { return AutoSqlQuery<T>._PrimaryKey; } }
        public bool HaveAggregate { get { return AutoSqlQuery<T>._HaveAggregate; } }

        public string Select { get; set; }
        public string From { get; set; }
        public string Where { get; set; }
        public string Having { get; set; }
        public string GroupBy { get; set; }
        public string OrderBy { get; set; }

        /// <summary>
        /// Stays null until SetCustomMacro is first called, and ReplaceTags accepts null here.
        /// </summary>
        private Dictionary<string, string> _CustomMacro = null;

        /// <summary>
        /// Goes in front of every column alias in the SELECT and is passed to the mapper, so
        /// reading only works if both sides use the same prefix.
        /// </summary>
        private string _Prefix;

        /// <summary>
        /// Any exception thrown here fails the type initializer, and every later use of
        /// AutoSqlQuery&lt;T&gt; for that T then fails as well.
        /// </summary>
        static AutoSqlQuery()
        {
            _Attributes = new Dictionary<string, AutoSqlAttribute>();
            FillAttributesFromType(_Attributes, null, typeof(T), "");
            if (_Attributes.Count == 0)
            {
                throw new Exception(String.Format("Objet {0} non compatible avec AutoSqlQuery : aucune propriété mappée", typeof(T).FullName));
            }

            // Remplacement des macro 
            bool remplacementDone = true;
            // A Field can refer to another member as @Name, and that member's Field may itself
            // contain tags. The loop stops only when a full pass changes no Field.
            while (remplacementDone)
            {
                remplacementDone = false;
                foreach (KeyValuePair<string, AutoSqlAttribute> attr in _Attributes)
                {
                    string avant = attr.Value.Field;
                    // The expanded text is written back onto the attribute instance itself.
                    attr.Value.Field = ReplaceTags(attr.Value.Field);
                    remplacementDone |= (attr.Value.Field != avant);
                }
            }

			// Recherche de la clé
            List<string> pk = new List<string>();
            string firstKey = null;
            foreach (KeyValuePair<string, AutoSqlAttribute> attr in _Attributes)
            {
                // Only top-level members can be key columns, because nested keys contain "__".
                if (attr.Value.PK && !attr.Key.Contains("__"))
                {
                    pk.Add(attr.Key);
                }
                else if (firstKey == null)
                {
                    firstKey = attr.Key;
                }

                if (attr.Value.Aggregate)
                {
                    _HaveAggregate = true;
                }
            }

            // With members A and B and neither marked PK, PrimaryKey becomes ["A"].
            if (pk.Count == 0)
            {
                pk.Add(firstKey);
            }
            _PrimaryKey = pk.ToArray();

            // Trouver le Mapper 
            _Mapper = MapperCollection.GetMapper(typeof(T)) as AutoSqlIMapper<T>;
            if (_Mapper == null)
                throw new Exception(String.Format("Mapper pour les objets de type {0} non trouvé !", typeof(T).FullName));
        }


        /// <summary>
        /// Nested members substitute "[_arg1]" in their Field with the Arg1 of the parent member's
        /// attribute. Top-level members pass a null parent and stay unchanged.
        /// </summary>
        static private AutoSqlAttribute ReplaceArgs(AutoSqlAttribute parentAttr, AutoSqlAttribute attribute)
        {
            if (parentAttr != null && attribute != null && parentAttr.Arg1 != null)
            {
                attribute.Field = attribute.Field.Replace("[_arg1]", parentAttr.Arg1);
            }
            return attribute;
        }

        /// <summary>
        /// For example, "" and "Adresse" give "Adresse__", and one level deeper "Client__" and
        /// "Adresse" give "Client__Adresse__".
        /// </summary>
        static private string GetPrefix(string originalPrefix, string propName)
        {
            return originalPrefix + propName + "__";
        }

        /// <summary>
        /// A marked member whose type implements IAutoSql is not a column; its own marked members
        /// are added under the extended prefix. Only public members are examined, and a repeated
        /// key overwrites the earlier entry.
        /// </summary>
        static private void FillAttributesFromType(Dictionary<string, AutoSqlAttribute> attributes,
                                                    AutoSqlAttribute parentAttr, Type type, string prefix)
        {
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                AutoSqlAttribute attribute = prop.GetCustomAttribute(typeof(AutoSqlAttribute)) as AutoSqlAttribute;
                if (attribute != null)
                {

                    if (prop.PropertyType.GetInterfaces().Contains(typeof(IAutoSql)))
                    {
                        FillAttributesFromType(attributes, attribute, prop.PropertyType, GetPrefix(prefix, prop.Name));
                    }
                    else
                    {
                        _Attributes[prefix + prop.Name] = ReplaceArgs(parentAttr, attribute);
                    }
                }
            }

            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo field in fields)
            {
                AutoSqlAttribute attribute = field.GetCustomAttribute(typeof(AutoSqlAttribute)) as AutoSqlAttribute;
                if (attribute != null)
                {
                    if (field.FieldType.GetInterfaces().Contains(typeof(IAutoSql)))
                    {
                        FillAttributesFromType(attributes, attribute, field.FieldType, GetPrefix(prefix, field.Name));
                    }
                    else
                    {
                        _Attributes[prefix + field.Name] = ReplaceArgs(parentAttr, attribute);
                    }
                }
            }
        }

        static string ReplaceTags(string sqlTxt, Dictionary<string, string> customMacros = null)
        {
            if (sqlTxt == null || sqlTxt.Length == 0)
            {
                return "";
            }

            Regex replaceRegEx = new Regex(@"@@?([a-z0-9]+)?(\([^\)]+\)){0,1}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            int modifs = 1;
            while (modifs > 0)
            {
                modifs = 0;
                sqlTxt = replaceRegEx.Replace(sqlTxt, m =>
                {
                    Group groupName = m.Groups[1];
                    Group groupArg = m.Groups[2];
                        
                    if (groupArg.Success)
                    {
                        string macroFormat = AutoSqlQueryMacros.TryGet(groupName.Value);
                        if (macroFormat != null)
                        {
                            modifs += 1;
                            // The parentheses are stripped and the text is split on commas without
                            // trimming, so with a format "X({0},{1})", "@M(a,b)" gives "X(a,b)",
                            // while "(a, b)" passes " b".
                            return String.Format(macroFormat, groupArg.Value.Substring(1, groupArg.Value.Length - 2).Split(','));
                        }
                    }
                    else
                    {
                        if (_Attributes.ContainsKey(groupName.Value))
                        {
                            modifs += 1;
                            return _Attributes[groupName.Value].Field;
                        }
                        else if (customMacros != null && customMacros.ContainsKey(groupName.Value))
                        {
                            modifs += 1;
                            return customMacros[groupName.Value];
                        }
                    }

                    // Returning the match unchanged does not count as a change, which lets the
                    // loop end.
                    return m.Value;
                });
            }

            return sqlTxt;
        }

        /// <summary>
        /// Prend une requêtes SQL, avec les groupes " from, where, order by, group by, prefix " , on renvoi
        /// une requêtes SQL avec l'objet SQL, en remplaçant dans les requêtes les tags par la bonne 
        /// chaine
        /// </summary>
        public AutoSqlQuery(string from, string where = null, string orderBy = null, string groupBy = null, string prefix = "")
        {
            // "Clients c LEFT JOIN Cmd d ON (c.id=d.cid)" becomes "clients c ,cmd d " after the
            // two regexes below, which gives aliases clients→c and cmd→d.
            string fromLow = from.ToLower().Replace(" as ", " ");

            // Remplacer les jointures par des virgules
            fromLow = new Regex(@"(left|right|inner|outer|)[ ]*(join)[ ]*").Replace(fromLow, ",");
            // Only ON/USING conditions in parentheses are removed. Without parentheses the piece
            // has more than two words and adds no alias.
            fromLow = new Regex(@"(using|on)[ ]*\(.*?\)").Replace(fromLow, "");

            string[] fromSplit = fromLow.ToLower().Split(',');
            foreach (string tab in fromSplit)
            {
                string trimmed = tab.Trim();
                if (trimmed == "")
                    continue;
                string[] parts = trimmed.Split(' ');
                // A piece without an alias, such as "clients", has one word and is skipped.
                if( parts.Length == 2 )
                {
                    _Aliases[parts[0].Trim()] = parts[1].Trim();
                }
            }
            
            _Prefix = prefix;

            // Select is resolved here, before any SetCustomMacro call, so custom macros added
            // later reach Select only if GetSelect is called again and its result assigned.
            Select = GetSelect();
            From = from;
            Where = where;
            OrderBy = orderBy;
            GroupBy = groupBy;
        }

        /// <summary>
        /// Tests the unprefixed member key, including nested "A__B" keys.
        /// </summary>
        public bool ColumnsAliasExists(string alias)
        {
            return _Attributes.ContainsKey(alias);
        }

        public void SetCustomMacro( string name, string value)
        {
            if (_CustomMacro == null)
                _CustomMacro = new Dictionary<string, string>();
            _CustomMacro[name] = value;
        }

        /// <summary>
        /// With Field "c.nom", prefix "p_" and key "Nom", this appends "c.nom AS p_Nom". The
        /// trailing ", " is then cut off.
        /// </summary>
        private void BuildSelect(StringBuilder selectFields)
        {
            foreach (KeyValuePair<string, AutoSqlAttribute> attr in _Attributes)
            {
                selectFields.Append(attr.Value.Field);
                selectFields.Append(" AS ");
                selectFields.Append(_Prefix);
                selectFields.Append(attr.Key);
                selectFields.Append(", ");
            }
            if (_Attributes.Count > 0)
            {
                selectFields.Remove(selectFields.Length - 2, 2);
            }
        }

        public string GetSelect()
        {
            StringBuilder selectFields = new StringBuilder();
            BuildSelect(selectFields);
            return ResolveQuery(selectFields.ToString());
        }

        /// <summary>
        /// Tags are expanded before the "{table}" placeholders. Alias keys are lowercase, so a
        /// placeholder must use the lowercase table name.
        /// </summary>
        public string ResolveQuery(string query)
        {
            StringBuilder resolvedQuery = new StringBuilder(ReplaceTags(query, _CustomMacro));
            foreach( var alias in _Aliases )
            {
                resolvedQuery.Replace("{" + alias.Key + "}", alias.Value);
            }
            return resolvedQuery.ToString();
        }

        /// <summary>
        /// A non-null replacement list takes the place of Where, Having or OrderBy even when it is
        /// empty, and an empty list leaves that clause out. Blank items are dropped. Where and
        /// Having items are wrapped in parentheses and joined with AND, so ["a=1"," ","b=2"] gives
        /// "WHERE (a=1) AND (b=2)". Order items are joined with ", ".
        /// </summary>
        public string BuildQuery(IEnumerable<string> replaceWhere = null, IEnumerable<string> replaceOrderBy = null, IEnumerable<string> replaceHaving = null)
        {
            StringBuilder query = new StringBuilder();

            query.Append("SELECT ");
            query.Append(Select);
            query.Append(" FROM ");
            query.Append(From);

            List<string> whereTabs = new List<string>();
            if (replaceWhere != null)
            {
                foreach (string whereItem in replaceWhere)
                {
                    if (whereItem != null && whereItem.Trim() != "")
                        whereTabs.Add("(" + whereItem + ")");
                }
            }
            else if (Where != null && Where != "")
            {
                whereTabs.Add(Where);
            }

            string where = String.Join(" AND ", whereTabs);
            if (where != "")
            {
                query.Append(" WHERE ");
                query.Append(where);
            }

            if (GroupBy != null && GroupBy != "")
            {
                query.Append(" GROUP BY ");
                query.Append(GroupBy);
            }

            List<string> havingTabs = new List<string>();
            if (replaceHaving != null)
            {
                foreach (string havingItem in replaceHaving)
                {
                    if (havingItem != null && havingItem.Trim() != "")
                        havingTabs.Add("(" + havingItem + ")");
                }
            }
            else if (Having != null && Having != "")
            {
                havingTabs.Add(Having);
            }
            string having = String.Join(" AND ", havingTabs);
            if (having != "")
            {
                query.Append(" HAVING ");
                query.Append(having);
            }

            List<string> orderByTabs = new List<string>();
            if (replaceOrderBy != null)
            {
                foreach (string orderByItem in replaceOrderBy)
                {
                    if (orderByItem != null && orderByItem.Trim() != "")
                        orderByTabs.Add(orderByItem);
                }
            }
            else if (OrderBy != null && OrderBy != "")
            {
                orderByTabs.Add(OrderBy);
            }
            string orderBy = String.Join(", ", orderByTabs);
            if (orderBy != "")
            {
                query.Append(" ORDER BY ");
                query.Append(orderBy);
            }

            // Select was already resolved at construction and goes through ReplaceTags a second
            // time here along with the rest of the query.
            return ResolveQuery(query.ToString());
        }

        /// <summary>
        /// Builds a new T from the current row, reading the columns named with this instance's
        /// prefix.
        /// </summary>
        public T Fetch(IDataReader dbReader)
        {
            return _Mapper.Map(dbReader, this._Prefix);
        }

        /// <summary>
        /// Fills the existing object from the current row in the same way as Fetch.
        /// </summary>
        public void Fill(T obj, IDataReader dbReader)
        {
            _Mapper.Map(obj, dbReader, this._Prefix);
        }

    }
}
