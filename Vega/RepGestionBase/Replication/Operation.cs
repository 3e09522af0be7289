/*
 * Runs a list of replicated writes inside one database transaction and gathers the keys they
 * create. TraitementOperation takes a pooled connection, registers every instruction by id, then
 * passes each to Run, which calls the instruction's _WriteSql. That method calls back into Scalar,
 * Execute, SetKey and GiveParentKey, so _SqlConnection and ContexteMetier must be set before it
 * runs. SetKey spreads a new key to magic fields through _EspaceOperation, to linked instructions
 * found in _All, and to the NoReturns handed back to the caller. AutoCalCul subclasses add
 * computed fields to an insert before its SQL is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using logger;
using RepCommon;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace RepGestionBase.Replication
{
    public enum OperationWay
    {
        Execute
    }

    /// <summary>
    /// Valeur calculée par le réplicateur à l'insertion
    /// </summary>
    [XmlInclude(typeof(AutoCode)), XmlInclude(typeof(AutoMulti)), XmlInclude(typeof(AutoCodeBarres))]
    public abstract class AutoCalCul
    {
        public List<uint> Liens { get; set; } = new List<uint>();

        [XmlAttribute]
        public string Champ { get; set; }

        /// <summary>
        /// Key is the key the insert will write, or null when it has none; implementations add
        /// fields to the instruction.
        /// </summary>
        internal abstract void Apply(Instruction Instruction, Operation Operation, string Key);
    }

    /// <summary>
    /// Numéro suivant de Champ parmi les lignes du même ChampGroupe
    /// </summary>
    public class AutoCode : AutoCalCul
    {
        [XmlAttribute]
        public string ChampGroupe { get; set; }

        public AutoCode()
        {
        }

        public AutoCode(string Champ, string ChampGroupe, string Prefixe, string Suffixe)
        {
            this.Champ = Champ;
            this.ChampGroupe = ChampGroupe;
        }

        internal override void Apply(Instruction Instruction, Operation Operation, string Key)
        {
            Field groupe = Instruction.Fields.ReturnObject(ChampGroupe);
            string where = groupe == null || groupe.IsNull ? ChampGroupe + " IS NULL" : ChampGroupe + " = " + groupe.SqlValue;
            // The value is a subquery evaluated by the INSERT itself: the group's highest Champ
            // plus one, or 1 when the group has no row. Example: rows of famille 3 with codes up
            // to 7 give 8; a null group is matched with IS NULL.
            Instruction.Fields.Add(new NumField(Champ, string.Format("(SELECT COALESCE(MAX({0}), 0) + 1 FROM {1} WHERE {2})", Champ, Instruction.Table, where)));
        }
    }

    /// <summary>
    /// Numéro suivant de Champ dans toute la table
    /// </summary>
    public class AutoMulti : AutoCalCul
    {
        public AutoMulti()
        {
        }

        public AutoMulti(string Champ)
        {
            this.Champ = Champ;
        }

        internal override void Apply(Instruction Instruction, Operation Operation, string Key)
        {
            // The same subquery over the whole table, with no group.
            Instruction.Fields.Add(new NumField(Champ, string.Format("(SELECT COALESCE(MAX({0}), 0) + 1 FROM {1})", Champ, Instruction.Table)));
        }
    }

    /// <summary>
    /// Code barre EAN-13 interne quand le code est vide : le motif ("20&lt;id&gt;______&lt;key&gt;") reçoit le NUR
    /// et la clé de la ligne, les '_' sont complétés de zéros jusqu'à 12 chiffres, puis la clé de contrôle.
    /// </summary>
    public class AutoCodeBarres : AutoCalCul
    {
        [XmlAttribute]
        public string Pattern { get; set; }

        public TTypeDeCode[] Types { get; set; }

        public AutoCodeBarres()
        {
        }

        public AutoCodeBarres(string Pattern, TTypeDeCode[] Types)
        {
            this.Pattern = Pattern;
            this.Types = Types;
            Champ = "code";
        }

        public static string Generate(string Pattern, int Nur, string Key)
        {
            string text = Pattern.Replace("<id>", Nur.ToString()).Replace("<key>", Key);
            int fill = text.Count(c => c == '_');
            // Zeros fill the underscores until the text has 12 characters, underscores left out;
            // the pattern must hold at least one '_', since IndexOf would give -1. Example:
            // pattern 20<id>______<key>, Nur 5 and key 123 give 205______123, with six other
            // characters, so 205000000123.
            int zeros = Math.Max(0, 12 - (text.Length - fill));
            string digits = text.Substring(0, text.IndexOf('_')) + new string('0', zeros) + text.Substring(text.LastIndexOf('_') + 1);
            // A longer text keeps its last 12 digits; the EAN-13 check digit then makes 13.
            digits = digits.Substring(Math.Max(0, digits.Length - 12));
            return digits + Ean13.CheckDigit(digits);
        }

        internal override void Apply(Instruction Instruction, Operation Operation, string Key)
        {
            Field code = Instruction.Fields.ReturnObject(Champ);
            // A code is generated only when the insert has a key and its code is missing or blank;
            // a code that is given is kept.
            if (Key != null && (code == null || code.IsNull || code.Value.Trim() == ""))
                Instruction.Fields.Add(new Field(Champ, Generate(Pattern, Operation.ContexteMetier.NUR, Key)));
        }
    }

    /// <summary>
    /// Une clé créée par une instruction
    /// </summary>
    public class NoReturn
    {
        [XmlAttribute]
        public uint IdInstruction { get; set; }

        [XmlAttribute]
        public string Table { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        public object Tag { get; set; }

        [XmlIgnore]
        internal Instruction Instruction;

        public NoReturn()
        {
        }

        public NoReturn(Instruction Instruction, string Table)
        {
            this.Instruction = Instruction;
            IdInstruction = Instruction.IdInsttruction;
            this.Table = Table;
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Les clés créées par une opération
    /// </summary>
    public class NoReturns : SerializableXml<NoReturns>
    {
        public List<NoReturn> Items { get; set; } = new List<NoReturn>();

        public int Count => Items.Count;

        /// <summary>
        /// Ajoute la clé ; la valeur d'une clé sans valeur est celle de la colonne de clé de son instruction
        /// </summary>
        public void Add(NoReturn NoReturn)
        {
            // A NoReturn without a value takes the value of no_<table> from its instruction's
            // fields.
            if (NoReturn.Value == null && NoReturn.Instruction != null)
                NoReturn.Value = NoReturn.Instruction.Fields.ValeurChamp("no_" + NoReturn.Table.ToLower());
            // No second entry is added for an id already held with a live Instruction; entries
            // read back from XML carry no Instruction, so they never block one.
            if (!Items.Any(n => n.IdInstruction == NoReturn.IdInstruction && n.Instruction != null))
                Items.Add(NoReturn);
        }

        public void Add(NoReturns NoReturns)
        {
            // Appends every entry with no duplicate check.
            foreach (NoReturn noReturn in NoReturns.Items)
                Items.Add(noReturn);
        }

        /// <summary>
        /// La première clé créée dans la table
        /// </summary>
        public NoReturn ReturnNoReturn(string Table)
        {
            // Table is matched case-insensitively; null when no key was created in it.
            return Items.FirstOrDefault(n => string.Equals(n.Table, Table, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// L'espace des numéros magiques d'une opération
    /// </summary>
    public class EspaceOperation
    {
        public class Magic
        {
            public string Valeur;
        }

        /// <summary>
        /// Maps a MagicID to the key of the row created under it: SetKey fills it, and an
        /// instruction reads it to fill its magic fields before building its SQL.
        /// </summary>
        public readonly Dictionary<uint, Magic> _DicMagic = new Dictionary<uint, Magic>();
    }

    /// <summary>
    /// L'environnement de l'opération : les paramètres de l'utilisateur
    /// </summary>
    public class EnvironmentOperation
    {
        public IParamsValues UserParams;
    }

    /// <summary>
    /// Une opération du réplicateur : ses instructions, exécutées dans une transaction sur une connexion
    /// </summary>
    public class Operation
    {
        public const double Version = 1.0;

        /// <summary>
        /// Static: column checks are cached for the whole process under table.column in lower case
        /// and shared by all operations, hence the lock; a column added later is not seen.
        /// </summary>
        private static readonly Dictionary<string, bool> _Columns = new Dictionary<string, bool>();
        /// <summary>
        /// Instruction id to instruction, so the ids in Liens can reach their targets.
        /// </summary>
        private readonly Dictionary<uint, Instruction> _All = new Dictionary<uint, Instruction>();

        public Instructions Instructions { get; set; } = new Instructions();
        public RepCommon.Constantes.RepPriorities Priority { get; set; } = RepCommon.Constantes.RepPriorities.Standard;

        [XmlIgnore]
        public IDbConnection _SqlConnection;
        [XmlIgnore]
        public EspaceOperation _EspaceOperation = new EspaceOperation();
        [XmlIgnore]
        public EnvironmentOperation _Environment = new EnvironmentOperation();
        [XmlIgnore]
        internal ContexteMetier ContexteMetier;

        /// <summary>
        /// Exécute les instructions dans une transaction ; rend les clés créées
        /// </summary>
        public NoReturns TraitementOperation(ContexteMetier Contexte, ProgressTraitment Traitment, OperationWay Way)
        {
            NoReturns result = new NoReturns();
            // Without its own progress object, the context's is used to get the connection and to
            // check for cancellation.
            Traitment = Traitment ?? Contexte.ProgressTraitment;
            IDbConnection connection = Contexte.Pool.GetConnection(Traitment);
            try
            {
                IDbTransaction transaction = null;
                try
                {
                    // A null transaction makes the Commit and Rollback below do nothing.
                    transaction = connection.BeginTransaction();
                }
                catch (InvalidOperationException)
                {
                    // La connexion est déjà dans la transaction de l'appelant
                }
                try
                {
                    _SqlConnection = connection;
                    ContexteMetier = Contexte.OnConnection(connection);
                    _Environment.UserParams = Contexte.UserParams;
                    // Every instruction, children included, is registered before any runs, so a
                    // link can point to an instruction that runs later.
                    foreach (Instruction instruction in Instructions)
                        Register(instruction);
                    foreach (Instruction instruction in Instructions)
                    {
                        // Cancellation is checked before each top-level instruction, not inside
                        // its children.
                        Traitment.CancelCheck();
                        Run(instruction, Version, result);
                    }
                    transaction?.Commit();
                }
                catch
                {
                    // Any failure that reaches here, from an instruction with Erreur true, undoes
                    // the whole operation before the exception goes on.
                    transaction?.Rollback();
                    throw;
                }
            }
            finally
            {
                // Runs whether the work succeeds or not; Scalar and Execute need the connection
                // set again after this.
                _SqlConnection = null;
                Contexte.Pool.Delock(connection);
            }
            return result;
        }

        private void Register(Instruction instruction)
        {
            _All[instruction.IdInsttruction] = instruction;
            foreach (Instruction child in instruction.Instructions)
                Register(child);
        }

        /// <summary>
        /// Exécute une instruction ; l'échec d'une instruction sans Erreur est annulé seul
        /// </summary>
        public void Run(Instruction Instruction, double Version, NoReturns NoReturns)
        {
            // Registering again also covers instructions outside the initial list; a repeated id
            // overwrites its entry.
            Register(Instruction);
            if (Instruction.Erreur)
            {
                Instruction._WriteSql(this, Version, NoReturns);
                return;
            }
            // An instruction with Erreur false runs inside a savepoint: its failure, children
            // included, is undone alone and only logged, and the operation goes on. Nested
            // instructions reuse the name, and PostgreSQL then releases or rolls back to the most
            // recent savepoint of that name, the inner one.
            Execute("SAVEPOINT instruction");
            try
            {
                Instruction._WriteSql(this, Version, NoReturns);
                Execute("RELEASE SAVEPOINT instruction");
            }
            catch (Exception ex)
            {
                Execute("ROLLBACK TO SAVEPOINT instruction");
                ContexteMetier.Logs.Warning(ex, "Instruction {0} non exécutée", Instruction);
            }
        }

        /// <summary>
        /// La clé d'une ligne créée : aux champs magiques de son numéro, aux instructions liées et aux NoReturns
        /// </summary>
        internal void SetKey(Instruction Instruction, string Key, NoReturns NoReturns)
        {
            // A key column given as a magic field publishes the key under its MagicID for later
            // instructions.
            if (Instruction.Fields.ReturnObject(Instruction.KeyName) is MagicField magic)
                _EspaceOperation._DicMagic[magic.MagicID] = new EspaceOperation.Magic { Valeur = Key };
            // Each linked instruction gets the key under this instruction's key column name;
            // unregistered ids are ignored. Example: client key 42 linked to id 7 adds no_client =
            // 42 to instruction 7.
            foreach (uint lien in Instruction.Liens)
                if (_All.TryGetValue(lien, out Instruction target))
                    target.Fields.Add(new Field(Instruction.KeyName, Key));
            // Value is set here, so NoReturns.Add does not look it up in the fields.
            NoReturns.Add(new NoReturn(Instruction, Instruction.Table) { Value = Key });
        }

        /// <summary>
        /// Une instruction fille prend la clé de sa mère dans le champ du même nom, vide ou absent
        /// </summary>
        internal void GiveParentKey(Instruction Child, string KeyName, string Key)
        {
            Field field = Child.Fields.ReturnObject(KeyName);
            // An existing field is filled only when its value is empty, so a given key is kept; an
            // absent field is added only when the child's table has that column. Example: parent
            // client key 42 and child adresse with a no_client column give no_client = 42.
            if (field != null ? field.Value == "" : Child.Table != null && HasColumn(Child.Table, KeyName))
            {
                if (field != null)
                    field.Value = Key;
                else
                    Child.Fields.Add(new Field(KeyName, Key));
            }
        }

        public bool HasColumn(string Table, string Column)
        {
            string name = Table.ToLower() + "." + Column.ToLower();
            lock (_Columns)
            {
                // Asked once per table and column of the current schema, then answered from the
                // cache.
                if (!_Columns.TryGetValue(name, out bool exists))
                    _Columns[name] = exists = Convert.ToInt64(Scalar(string.Format("SELECT count(*) FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = '{0}' AND column_name = '{1}'", StringSQL.AddSlash(Table.ToLower()), StringSQL.AddSlash(Column.ToLower())))) > 0;
                return exists;
            }
        }

        /// <summary>
        /// Les colonnes de la clé primaire de la table
        /// </summary>
        public string[] PrimaryKey(string Table)
        {
            // Queried on every call, not cached. A table with no primary key, or unknown to
            // to_regclass, yields a null aggregate that Scalar turns into null, giving an array
            // holding one empty string that matches no field.
            return Convert.ToString(Scalar(string.Format("SELECT string_agg(a.attname, ',') FROM pg_index AS i JOIN pg_attribute AS a ON (a.attrelid = i.indrelid AND a.attnum = ANY(i.indkey)) " +
                "WHERE i.indisprimary AND i.indrelid = to_regclass('{0}')", StringSQL.AddSlash(Table.ToLower())))).Split(',');
        }

        public object Scalar(string Sql)
        {
            using (IDbCommand command = Command(Sql))
            {
                try
                {
                    object result = command.ExecuteScalar();
                    // DBNull becomes null, so a NULL value and an empty result look the same to
                    // callers.
                    return result is DBNull ? null : result;
                }
                catch (Exception ex)
                {
                    // Any error is rethrown as UEG_Exception carrying the SQL text.
                    throw new UEG_Exception(ex, 16777284, Sql);
                }
            }
        }

        public int Execute(string Sql)
        {
            using (IDbCommand command = Command(Sql))
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new UEG_Exception(ex, 16777284, Sql);
                }
            }
        }

        private IDbCommand Command(string Sql)
        {
            ContexteMetier?.Logs.Debug("Requête SQL : {0}", Sql);
            // Uses the connection set by TraitementOperation; outside it, _SqlConnection is null
            // and this throws NullReferenceException.
            IDbCommand command = _SqlConnection.CreateCommand();
            command.CommandText = Sql;
            return command;
        }
    }
}
