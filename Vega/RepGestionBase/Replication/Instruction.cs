using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using logger;

namespace RepGestionBase.Replication
{
    public enum TypeInstruction
    {
        Insert,
        NoInsert
    }

    /// <summary>
    /// Une écriture répliquée : le réplicateur l'exécute dans une opération (une transaction), puis ses
    /// instructions filles, qui reçoivent la clé de la ligne écrite.
    /// </summary>
    public abstract class Instruction
    {
        private static int _LastId;

        protected Fields _Fields = new Fields();
        protected Instructions _Instructions = new Instructions();

        [XmlIgnore]
        protected Operation _Operation;

        [XmlAttribute]
        public uint IdInsttruction { get; set; }

        [XmlAttribute]
        public string Table { get; set; }

        [XmlAttribute]
        public TypeInstruction TypeInstruction { get; set; } = TypeInstruction.Insert;

        /// <summary>
        /// false : l'échec de cette instruction n'est pas une erreur de l'opération
        /// </summary>
        [XmlAttribute]
        public bool Erreur { get; set; } = true;

        public Fields Fields
        {
            get { return _Fields; }
            set { _Fields = value; }
        }

        public Instructions Instructions
        {
            get { return _Instructions; }
            set { _Instructions = value; }
        }

        /// <summary>
        /// Les instructions qui reçoivent la clé de la ligne écrite par celle-ci
        /// </summary>
        public List<uint> Liens { get; set; } = new List<uint>();

        public List<AutoCalCul> AutoCalCuls { get; set; } = new List<AutoCalCul>();

        protected Instruction()
        {
            NewIdReplicateur();
        }

        protected Instruction(string Table, IEnumerable<Field> Fields) : this()
        {
            this.Table = Table;
            _Fields = new Fields(Fields);
        }

        /// <summary>
        /// La colonne de la clé de la table : no_&lt;table&gt;
        /// </summary>
        [XmlIgnore]
        public string KeyName => "no_" + Table.ToLower();

        public void NewIdReplicateur()
        {
            IdInsttruction = (uint)Interlocked.Increment(ref _LastId);
        }

        protected void _InitEnvironement(Operation Operation)
        {
            _Operation = Operation;
        }

        protected ContexteMetier GetContexteMetier(Operation Operation)
        {
            return Operation.ContexteMetier;
        }

        /// <summary>
        /// Donne aux champs magiques la clé des lignes déjà créées sous leur numéro
        /// </summary>
        protected void GetUpdateMagicField(Operation Operation)
        {
            foreach (MagicField field in _Fields.OfType<MagicField>())
                if ((field.Value == "" || field.IsNull) && Operation._EspaceOperation._DicMagic.TryGetValue(field.MagicID, out EspaceOperation.Magic magic))
                    field.Value = magic.Valeur;
        }

        protected void _ChangeNumeroKey()
        {
            GetUpdateMagicField(_Operation);
        }

        /// <summary>
        /// Numéro répliqué vers numéro interne : une seule base, ils sont égaux
        /// </summary>
        protected string _ReturnRNoInterne(string Champ, string Valeur, string Table, object Defaut)
        {
            return Valeur;
        }

        protected int _Execute(string Sql)
        {
            return _Operation.Execute(Sql);
        }

        /// <summary>
        /// La requête de l'instruction ; si elle rend une ligne, sa première colonne est la clé de la ligne écrite
        /// </summary>
        protected internal virtual string _SqlQuery()
        {
            return null;
        }

        /// <summary>
        /// La clé de la ligne que touche l'instruction, quand elle est connue avant l'exécution
        /// </summary>
        protected virtual string KnownKey()
        {
            return null;
        }

        protected internal virtual void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            GetUpdateMagicField(Operation);
            string sql = _SqlQuery();
            object result = sql == null ? null : Operation.Scalar(sql);
            string key = result == null || result is DBNull ? KnownKey() : Convert.ToString(result, System.Globalization.CultureInfo.InvariantCulture);
            if (result != null && !(result is DBNull))
                Operation.SetKey(this, key, NoReturns);
            foreach (Instruction child in _Instructions)
            {
                if (key != null)
                    Operation.GiveParentKey(child, KeyName, key);
                Operation.Run(child, Version, NoReturns);
            }
        }

        public override string ToString()
        {
            return GetType().Name + " " + Table + " (" + string.Join(", ", _Fields.Select(f => f.ToString())) + ")";
        }
    }

    /// <summary>
    /// Liste ordonnée d'instructions
    /// </summary>
    public class Instructions : List<Instruction>
    {
        private static XmlSerializer _Serializer;

        public void Add(Instructions Instructions)
        {
            if (Instructions != null)
                AddRange(Instructions);
        }

        /// <summary>
        /// Le sérialiseur XML, qui connaît toutes les instructions et tous les champs
        /// </summary>
        public static XmlSerializer Serializer
        {
            get
            {
                return _Serializer ?? (_Serializer = new XmlSerializer(typeof(Instructions), typeof(Instruction).Assembly.GetTypes()
                    .Where(t => typeof(Instruction).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic).ToArray()));
            }
        }

        public string ToXml()
        {
            using (System.IO.StringWriter writer = new System.IO.StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static Instructions LoadFromXML(string xml)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(xml))
                return (Instructions)Serializer.Deserialize(reader);
        }
    }
}
