/*
 * Maps each Right to a Permission: values set explicitly win, otherwise the RightCfgAttribute on
 * the enum field gives a default or points to another right whose effective value is copied. The
 * attributes are read once by reflection into a static schema. Permissions are compared by their
 * enum order, which drives the + merge, Contains and ContainsAll. RightsJsonConverter stores only
 * the explicit entries as a JSON object of right names to lower-cased permission names.
 */
using System;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;

namespace IOLicence.V2
{
    internal class RightsJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Rights r = value as Rights;
            if (r != null)
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<Right, Permission> right in r)
                {
                    writer.WritePropertyName(right.Key.ToString());
                    // The permission is written by its enum name in lower case; ReadJson parses it
                    // back case-insensitively.
                    writer.WriteValue(Enum.GetName(typeof(Permission), right.Value).ToLower());
                }
                writer.WriteEndObject();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Rights current = new Rights();

            // Each non-null token value is taken as a right name and the next token as its
            // permission; pairs where either name fails to parse are skipped without error.
            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    string RightName = reader.Value.ToString();
                    Right R;
                    Permission P;
                    if (reader.Read() && reader.Value != null &&
                        Enum.TryParse<Right>(RightName, true, out R) &&
                        Enum.TryParse(reader.Value.ToString(), true, out P))
                    {
                        
                        current[R] = P;
                    }
                }
            }
            return current;
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Rights));
        }
    }
    //RightCfg attribute for rights enum elements
    [AttributeUsage(AttributeTargets.Field)]
    public class RightCfgAttribute : Attribute
    {
        public RightsCategory Category = RightsCategory.Divers;
        /// <summary>
        /// Used only when DuplicateOtherRight has no value.
        /// </summary>
        internal Permission DefaultRight;
        internal Right? DuplicateOtherRight;
        public RightCfgAttribute(Permission userRight = Permission.None, RightsCategory category = RightsCategory.Divers)
        {
            DefaultRight = userRight;
            Category = category;
        }
        public RightCfgAttribute(Right sameAsOtherRight, RightsCategory category = RightsCategory.Divers)
        {
            DuplicateOtherRight = sameAsOtherRight;
            Category = category;
        }

        public RightCfgAttribute(RightsCategory category)
        {
            Category = category;
        }
    }
    [JsonConverter(typeof(RightsJsonConverter))]
    public class Rights : IEnumerable<KeyValuePair<Right, Permission>>
    {
        /// <summary>
        /// Filled once by the static constructor; rights without a RightCfgAttribute have no entry
        /// here.
        /// </summary>
        static ConcurrentDictionary<Right, RightCfgAttribute> _RightsSchema;
        public static Rights GetAllRights()
        {
            Rights rs = new Rights();
            foreach (Right r in Enum.GetValues(typeof(Right)))
            {
                // Every right is stored explicitly as RW, so schema defaults and duplications no
                // longer apply to this instance.
                rs._Rights.TryAdd(r, Permission.RW);
            }
            return rs;
        }
        private ConcurrentDictionary<Right, Permission> _Rights = new ConcurrentDictionary<Right, Permission>();
        static Rights()
        {
            _RightsSchema = new ConcurrentDictionary<Right, RightCfgAttribute>();
            
            foreach (object item in Enum.GetValues(typeof(Right)))
            {
                // The attribute is read from the enum field named after the value.
                RightCfgAttribute cfg = typeof(Right).GetField(item.ToString()).GetCustomAttribute<RightCfgAttribute>();
                if (cfg != null)
                {
                    _RightsSchema[(Right)item] = cfg;
                }
            }
        }

        public Permission this[Right right]
        {
            get
            {
                Permission res = Permission.None;
                RightCfgAttribute cfg = null;
                // An explicitly stored value takes precedence over the schema.
                if (_Rights.TryGetValue(right, out res))
                {                    
                }
                else if (_RightsSchema.TryGetValue(right, out cfg))
                {
                    if (cfg.DuplicateOtherRight.HasValue)
                    {
                        //copie du droit ayant la clef spécifiée
                        return this[cfg.DuplicateOtherRight.Value];
                    }
                    return cfg.DefaultRight;
                }
                // Reached when the right has neither a stored value nor an attribute; TryGetValue
                // has reset res to the default Permission value.
                return res;
            }
            set
            {
                _Rights[right] = value;
            }
        }
        /// <summary>
        /// Builds a new Rights from the explicit entries of both operands, keeping the higher
        /// permission when both contain the same right. Schema defaults are not copied, and neither
        /// operand is modified.
        /// </summary>
        public static Rights operator +(Rights a, Rights b)
        {
            Rights r = new Rights();
            foreach (KeyValuePair<Right, Permission> rp in a._Rights)
            {
                r._Rights[rp.Key] = rp.Value;
            }
            foreach (KeyValuePair<Right, Permission> rp in b._Rights)
            {
                if (r._Rights.ContainsKey(rp.Key))
                {
                    if (rp.Value > r._Rights[rp.Key])
                    {                        
                        r._Rights[rp.Key] = rp.Value;
                    }
                }
                else
                {
                    r._Rights[rp.Key] = rp.Value;
                }
            }
            return r;
        }
        public bool Contains(Right r, Permission p)
        {
            // Uses the effective value, including schema defaults, and requires at least p in enum
            // order.
            return this[r] >= p;
        }
        public bool ContainsAll(Rights b)
        {
            // A null requirement is treated as satisfied.
            if (b == null)
                return true;

            // Only b's explicit entries are checked, each against this instance's effective
            // permission.
            foreach (KeyValuePair<Right, Permission> rp in b)
            {
                if (this[rp.Key] < rp.Value)
                    return false;
            }
            return true;
        }
        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
        public static Rights FromJSON(string json)
        {
            return JsonConvert.DeserializeObject<Rights>(json);
        }
        /// <summary>
        /// Enumerates explicit entries only; rights that resolve through the schema are not listed.
        /// </summary>
        public IEnumerator<KeyValuePair<Right, Permission>> GetEnumerator()
        {
            return _Rights.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Rights.GetEnumerator();
        }
    }
}
