using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    public enum TypeField
    {
        Reel,
        Auto
    }

    public enum Comparaison
    {
        AND,
        OR
    }

    public interface IField
    {
        string Name { get; }
        string Value { get; }
        string SqlValue { get; }
    }

    /// <summary>
    /// Une colonne et sa valeur en texte ; "%nil%" vaut NULL. Les noms se comparent sans la casse.
    /// </summary>
    [XmlInclude(typeof(NumField)), XmlInclude(typeof(RefXMLField)), XmlInclude(typeof(MagicField))]
    public class Field : IField
    {
        public const string Nil = "%nil%";

        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; } = "";

        public Field()
        {
        }

        public Field(string Name, string Value)
        {
            this.Name = Name;
            this.Value = Value ?? Nil;
        }

        public Field(string Name, object Value) : this(Name, Format(Value))
        {
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return Nil;
                case DateTime date:
                    return StringSQL.FormatSQLDateTime(date);
                case bool b:
                    return b ? "1" : "0";
                case Enum e:
                    return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool IsNull => Value == null || Value == Nil;

        /// <summary>
        /// La valeur écrite dans une requête SQL
        /// </summary>
        [XmlIgnore]
        public virtual string SqlValue => IsNull ? "NULL" : "'" + StringSQL.AddSlash(Value) + "'";

        public override string ToString()
        {
            return Name + " = " + Value;
        }

        /// <summary>
        /// Champ décrit par sa nature (réel, clé) et sa taille : sa valeur s'écrit comme celle des autres
        /// </summary>
        public Field(string Name, TypeField Type, int Taille, object Value) : this(Name, Value)
        {
        }
    }

    /// <summary>
    /// Valeur écrite telle quelle (nombre, littéral de tableau)
    /// </summary>
    public class NumField : Field
    {
        public NumField()
        {
        }

        public NumField(string Name, string RawValue) : base(Name, RawValue)
        {
        }

        public override string SqlValue => IsNull ? "NULL" : Value;
    }

    /// <summary>
    /// Valeur XML (définition d'un filtre)
    /// </summary>
    public class RefXMLField : Field
    {
        public RefXMLField()
        {
        }

        public RefXMLField(string Name, string Xml) : base(Name, Xml)
        {
        }
    }

    /// <summary>
    /// Numéro unique dans le processus, qui relie une ligne pas encore créée à ceux qui attendent sa clé
    /// </summary>
    public class MagicNumber
    {
        private static int _Last;

        public uint Value { get; }

        private MagicNumber(uint value)
        {
            Value = value;
        }

        public static MagicNumber CreateMagic()
        {
            return new MagicNumber((uint)Interlocked.Increment(ref _Last));
        }

        /// <summary>
        /// Numéro magique créé par le réplicateur en cours d'opération
        /// </summary>
        public static MagicNumber CreateRepMagic()
        {
            return new MagicNumber((uint)Interlocked.Increment(ref _Last) | 0x80000000u);
        }
    }

    /// <summary>
    /// Champ dont la valeur est la clé d'une ligne créée plus tôt dans l'opération, sous le même numéro magique
    /// </summary>
    public class MagicField : Field
    {
        [XmlAttribute]
        public uint MagicID { get; set; }

        public MagicField()
        {
        }

        public MagicField(string Name, string Value) : this(Name, Value, MagicNumber.CreateMagic())
        {
        }

        public MagicField(string Name, string Value, MagicNumber Magic) : this(Name, Value, Magic.Value)
        {
        }

        public MagicField(string Name, string Value, uint MagicID) : base(Name, Value)
        {
            this.MagicID = MagicID;
        }
    }

    /// <summary>
    /// Les champs d'une instruction : un champ du même nom (sans la casse) remplace le précédent
    /// </summary>
    public class Fields : IEnumerable<Field>
    {
        private readonly List<Field> _Fields = new List<Field>();

        public int Count => _Fields.Count;

        public Fields()
        {
        }

        public Fields(IEnumerable<Field> fields)
        {
            if (fields != null)
                foreach (Field field in fields)
                    Add(field);
        }

        public void Add(Field field)
        {
            int i = _Fields.FindIndex(f => string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
                _Fields[i] = field;
            else
                _Fields.Add(field);
        }

        public bool Remove(Field field)
        {
            return field != null && _Fields.Remove(field);
        }

        public Field ReturnObject(string Name)
        {
            return _Fields.Find(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// La valeur du champ, null s'il est absent
        /// </summary>
        public string ValeurChamp(string Name)
        {
            return ReturnObject(Name)?.Value;
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return _Fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Fields.GetEnumerator();
        }

        public Field[] ToArray()
        {
            return _Fields.ToArray();
        }
    }
}
