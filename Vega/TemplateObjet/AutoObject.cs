using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace TemplateObjet
{
    /// <summary>
    /// Objet qui sait se copier en profondeur et se comparer
    /// </summary>
    public interface IAutoObject
    {
        object Clone(Hashtable Analyse);
        int CompareTo(Hashtable Analyse, object obj);
    }

    /// <summary>
    /// Champ que la copie profonde partage au lieu de le copier
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NonCloneAttribute : Attribute
    {
    }

    /// <summary>
    /// Table de hachage qui se copie
    /// </summary>
    [Serializable]
    public class HashTableClone : Hashtable
    {
    }

    /// <summary>
    /// Copie profonde et comparaison par réflexion
    /// </summary>
    public static class AutoObject
    {
        public static object StaticClone(object Source)
        {
            return StaticClone(new Hashtable(), Source);
        }

        /// <summary>
        /// Copie profonde ; Analyse garde les objets déjà copiés. Les champs [NonClone] sont partagés, pas copiés.
        /// </summary>
        public static object StaticClone(Hashtable Analyse, object Source)
        {
            if (Source == null || Source is string || Source.GetType().IsValueType || Source is Type || Source is Delegate)
                return Source;
            if (Analyse.ContainsKey(Source))
                return Analyse[Source];
            if (Source is Array array)
            {
                Array copy = (Array)array.Clone();
                Analyse[Source] = copy;
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(StaticClone(Analyse, array.GetValue(i)), i);
                return copy;
            }
            object clone = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(Source.GetType());
            Analyse[Source] = clone;
            for (Type type = Source.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(Source);
                    if (field.IsDefined(typeof(NonCloneAttribute), false))
                        field.SetValue(clone, value);
                    else
                        field.SetValue(clone, value is IAutoObject auto && value != Source ? auto.Clone(Analyse) : StaticClone(Analyse, value));
                }
            }
            return clone;
        }

        /// <summary>
        /// Compare deux objets : par IComparable, sinon par leurs champs dans l'ordre de déclaration
        /// </summary>
        public static int StaticCompareTo(object a, object b)
        {
            return StaticCompareTo(new Hashtable(), a, b);
        }

        /// <summary>
        /// Compare deux objets comme StaticCompareTo(a, b) ; Analyse garde les paires déjà comparées ou en cours de
        /// comparaison, qui comptent pour égales (une référence en retour, parent ou enfant, ne boucle pas)
        /// </summary>
        public static int StaticCompareTo(Hashtable Analyse, object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (a is IComparable comparable && a.GetType() == b.GetType())
                return comparable.CompareTo(b);
            Tuple<object, object> paire = Tuple.Create(a, b);
            if (Analyse.ContainsKey(paire))
                return 0;
            Analyse[paire] = paire;
            foreach (FieldInfo field in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                int result = StaticCompareTo(Analyse, field.GetValue(a), b.GetType() == a.GetType() ? field.GetValue(b) : null);
                if (result != 0)
                    return result;
            }
            return 0;
        }
    }

    /// <summary>
    /// Objet qui se sérialise en XML
    /// </summary>
    [Serializable]
    public class SerializableXml<T> where T : class
    {
        private static XmlSerializer _Serializer;

        public static XmlSerializer Serializer
        {
            get { return _Serializer ?? (_Serializer = new XmlSerializer(typeof(T))); }
        }

        public string ToXml()
        {
            using (StringWriter writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static T LoadFromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            using (StringReader reader = new StringReader(xml))
                return (T)Serializer.Deserialize(reader);
        }
    }
}
