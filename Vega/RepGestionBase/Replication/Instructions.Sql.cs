/*
 * Builds the SQL text for each kind of replicated write, which the base _WriteSql runs as a scalar
 * query, taking the first column it returns as the written row's key. Insert variants draw a
 * missing key from the table's serial sequence and end with RETURNING, so the key comes back.
 * InstInsNotExist and InstInsToUpdate first query or update an existing row through _Operation;
 * when one is found, they return a SELECT of its literal key instead of an INSERT. Every _SqlQuery
 * uses _Operation, so it may only run from _WriteSql, after _InitEnvironement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// INSERT ; une clé vide en demande une nouvelle, rendue dans les NoReturns
    /// </summary>
    public class InstructionInsert : Instruction
    {
        public InstructionInsert()
        {
        }

        public InstructionInsert(string Table, Fields Fields) : base(Table, Fields)
        {
        }

        public InstructionInsert(string Table, Fields Fields, AutoCalCul[] AutoCalCuls) : base(Table, Fields)
        {
            if (AutoCalCuls != null)
                this.AutoCalCuls.AddRange(AutoCalCuls);
        }

        public InstructionInsert(string Table, params Field[] Fields) : base(Table, Fields)
        {
        }

        /// <summary>
        /// Prend une nouvelle clé dans la séquence de la table quand elle n'est pas donnée
        /// </summary>
        protected string AssureKey()
        {
            Field keyField = _Fields.ReturnObject(KeyName);
            string key = keyField?.Value;
            // A missing, empty or null key is drawn from the serial sequence behind the key
            // column, but only when the table has that column. Example: table client with no
            // no_client field and the sequence at 41 gets no_client = 42 added as a new field.
            if ((key == null || key == "" || keyField.IsNull) && _Operation.HasColumn(Table, KeyName))
            {
                key = Convert.ToString(_Operation.Scalar(string.Format("SELECT nextval(pg_get_serial_sequence('{0}', '{1}'))", Table.ToLower(), KeyName)));
                if (keyField != null)
                    keyField.Value = key;
                else
                    _Fields.Add(new Field(KeyName, key));
            }
            // Null means the insert has no key of its own: the key column is left out and no
            // RETURNING is added.
            return key == "" || (keyField != null && keyField.IsNull) ? null : key;
        }

        protected internal override string _SqlQuery()
        {
            string key = AssureKey();
            // Auto-calculations run once the key is settled, since AutoCodeBarres builds its code
            // from it; the fields they add appear in the INSERT below.
            foreach (AutoCalCul autoCalCul in AutoCalCuls)
                autoCalCul.Apply(this, _Operation, key);
            List<Field> fields = _Fields.Where(f => !(f.Name.Equals(KeyName, StringComparison.OrdinalIgnoreCase) && key == null)).ToList();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Table, string.Join(", ", fields.Select(f => f.Name)), string.Join(", ", fields.Select(f => f.SqlValue)));
            // RETURNING makes the Scalar call in _WriteSql yield the key, which then goes to
            // SetKey and to the child instructions. Without it the INSERT returns no row and no
            // key is recorded. Example: INSERT INTO client (nom, no_client) VALUES (…, …)
            // RETURNING no_client.
            return key == null ? sql : sql + " RETURNING " + KeyName;
        }
    }

    /// <summary>
    /// INSERT d'une ligne de liaison sans clé propre
    /// </summary>
    public class InstInsLien : InstructionInsert
    {
        public InstInsLien()
        {
        }

        public InstInsLien(string Table, Fields Fields) : base(Table, Fields)
        {
        }
    }

    /// <summary>
    /// INSERT d'une liaison dont des champs sont magiques
    /// </summary>
    public class InstInsertLienMagic : InstructionInsert
    {
        [XmlAttribute]
        public bool Unique { get; set; }

        public InstInsertLienMagic()
        {
        }

        public InstInsertLienMagic(string Table, IEnumerable<Field> Fields, bool Unique) : base(Table, new Fields(Fields))
        {
            this.Unique = Unique;
        }

        protected internal override string _SqlQuery()
        {
            string sql = base._SqlQuery();
            // Unique : INSERT … SELECT valeurs WHERE NOT EXISTS (une ligne aux mêmes valeurs, clé à part) RETURNING clé
            int fin = sql.EndsWith(" RETURNING " + KeyName) ? sql.Length - (" RETURNING " + KeyName).Length : sql.Length;
            // With Unique, the closing parenthesis of VALUES is cut, VALUES becomes SELECT, and a
            // NOT EXISTS test over every non-key field is added before the RETURNING suffix is put
            // back. Example: INSERT INTO lien (a, b) VALUES (1, 2) becomes INSERT INTO lien (a, b)
            // SELECT 1, 2 WHERE NOT EXISTS (SELECT 1 FROM lien WHERE a = 1 AND b = 2). When the
            // row already exists, nothing is inserted and no key is recorded.
            return Unique ? sql.Substring(0, fin - 1).Replace(") VALUES (", ") SELECT ") + " WHERE NOT EXISTS (SELECT 1 FROM " + Table + " WHERE " + string.Join(" AND ", _Fields.Where(f => !f.Name.Equals(KeyName, StringComparison.OrdinalIgnoreCase)).Select(f => f.Name + (f.IsNull ? " IS NULL" : " = " + f.SqlValue))) + ")" + sql.Substring(fin) : sql;
        }
    }

    /// <summary>
    /// INSERT d'une ligne dont les champs magiques sont résolus par le réplicateur
    /// </summary>
    public class InsInsertMagic : InstructionInsert
    {
        public InsInsertMagic()
        {
        }

        public InsInsertMagic(string Table, Fields Fields) : base(Table, Fields)
        {
        }
    }

    /// <summary>
    /// Code barre d'un critère et d'une taille
    /// </summary>
    public class InstGencod : InstructionInsert
    {
        [XmlAttribute]
        public string No_CritMod { get; set; }

        [XmlAttribute]
        public string No_LibTaille { get; set; }

        public InstGencod()
        {
        }

        /// <summary>
        /// Writes into table code; No_CritMod and No_LibTaille are kept as attributes and do not
        /// enter the SQL built by the base insert.
        /// </summary>
        public InstGencod(Fields Fields, string No_CritMod, string No_LibTaille) : base("code", Fields)
        {
            this.No_CritMod = No_CritMod;
            this.No_LibTaille = No_LibTaille;
        }
    }

    /// <summary>
    /// Code barre en doublon d'un critère et d'une taille
    /// </summary>
    public class InstDoublon : InstGencod
    {
        public InstDoublon()
        {
        }

        public InstDoublon(Fields Fields, string No_CritMod, string No_LibTaille) : base(Fields, No_CritMod, No_LibTaille)
        {
        }
    }

    /// <summary>
    /// INSERT sauf si une ligne a déjà ces valeurs : la clé rendue est alors la sienne
    /// </summary>
    public class InstInsNotExist : InstructionInsert
    {
        public InstInsNotExist()
        {
        }

        public InstInsNotExist(string Table, Field[] Fields) : base(Table, Fields)
        {
        }

        protected internal override string _SqlQuery()
        {
            // Looks for a row equal on every non-key field, with null fields tested by IS NULL;
            // LIMIT 1 keeps one row when several match.
            object existing = _Operation.Scalar(string.Format("SELECT {0} FROM {1} WHERE {2} LIMIT 1", KeyName, Table,
                string.Join(" AND ", _Fields.Where(f => !f.Name.Equals(KeyName, StringComparison.OrdinalIgnoreCase)).Select(f => f.Name + (f.IsNull ? " IS NULL" : " = " + f.SqlValue)))));
            // A found key is returned as a literal SELECT, so _WriteSql records the existing key
            // through SetKey just as it would a new one, and no sequence value is drawn. Example:
            // existing key 17 gives SELECT '17'.
            return existing == null ? base._SqlQuery() : string.Format("SELECT '{0}'", StringSQL.AddSlash(Convert.ToString(existing)));
        }
    }

    /// <summary>
    /// UPDATE de la ligne no_&lt;table&gt; = No_Interne
    /// </summary>
    public class InstructionUpdate : Instruction
    {
        [XmlAttribute]
        public string No_Interne { get; set; }

        [XmlAttribute]
        public bool DNRAM { get; set; }

        public InstructionUpdate()
        {
        }

        public InstructionUpdate(string Table, Fields Fields, string No_Interne) : base(Table, Fields)
        {
            this.No_Interne = No_Interne;
        }

        public InstructionUpdate(string Table, Field[] Fields, string No_Interne) : base(Table, Fields)
        {
            this.No_Interne = No_Interne;
        }

        /// <summary>
        /// Gives _WriteSql the row's number, so child instructions still get no_&lt;table&gt;
        /// although the UPDATE returns no row; SetKey is not called, so no NoReturn or link is
        /// made.
        /// </summary>
        protected override string KnownKey()
        {
            return No_Interne;
        }

        protected string SetClause()
        {
            return string.Join(", ", _Fields.Where(f => !f.Name.Equals(KeyName, StringComparison.OrdinalIgnoreCase)).Select(f => f.Name + " = " + f.SqlValue));
        }

        protected internal override string _SqlQuery()
        {
            return string.Format("UPDATE {0} SET {1} WHERE {2} = '{3}'", Table, SetClause(), KeyName, StringSQL.AddSlash(No_Interne));
        }
    }

    public class InstUpdateNoInterne : InstructionUpdate
    {
        public InstUpdateNoInterne()
        {
        }

        public InstUpdateNoInterne(string Table, Field[] Fields, string No_Interne) : base(Table, Fields, No_Interne)
        {
        }
    }

    /// <summary>
    /// UPDATE des lignes qui remplissent une condition : ConditionFormat reçoit les valeurs des champs de condition
    /// </summary>
    public class InstructionUpdateWithCondition : InstructionUpdate
    {
        [XmlAttribute]
        public string ConditionFormat { get; set; }

        public Fields ConditionFields { get; set; } = new Fields();

        public InstructionUpdateWithCondition()
        {
        }

        /// <summary>
        /// No_Interne is null here, so KnownKey yields nothing and child instructions get no parent
        /// key.
        /// </summary>
        public InstructionUpdateWithCondition(string Table, Field[] Values, string ConditionFormat, Field[] ConditionValues) : base(Table, Values, null)
        {
            this.ConditionFormat = ConditionFormat;
            ConditionFields = new Fields(ConditionValues);
        }

        protected internal override string _SqlQuery()
        {
            // Condition values are escaped but not quoted, so ConditionFormat must supply the
            // quotes. Example: format ref = '{0}' AND site = '{1}' with values A and 2 gives WHERE
            // ref = 'A' AND site = '2'.
            object[] values = ConditionFields.Select(f => (object)StringSQL.AddSlash(f.Value)).ToArray();
            return string.Format("UPDATE {0} SET {1} WHERE {2}", Table, SetClause(), string.Format(ConditionFormat, values));
        }
    }

    /// <summary>
    /// UPDATE des lignes qui ont ces valeurs (Comparaison entre les conditions) ou de la ligne d'un numéro
    /// </summary>
    public class InsUpdateMagic : InstructionUpdate
    {
        [XmlAttribute]
        public Comparaison Comparaison { get; set; }

        public Fields Where { get; set; } = new Fields();

        public InsUpdateMagic()
        {
        }

        /// <summary>
        /// The number becomes No_Interne, so the plain UPDATE by key is used; Cast throws
        /// InvalidCastException when an element of Set is not a Field.
        /// </summary>
        public InsUpdateMagic(string Table, IField[] Set, long No) : base(Table, Set.Cast<Field>().ToArray(), No.ToString())
        {
        }

        public InsUpdateMagic(string Table, IField[] Set, Comparaison Comparaison, params Field[] Where) : base(Table, Set.Cast<Field>().ToArray(), null)
        {
            this.Comparaison = Comparaison;
            this.Where = new Fields(Where);
        }

        protected internal override string _SqlQuery()
        {
            // Without a number, the Where fields are joined using the name of the Comparaison
            // value as the operator, with null values tested by IS NULL.
            if (No_Interne != null)
                return base._SqlQuery();
            return string.Format("UPDATE {0} SET {1} WHERE {2}", Table, SetClause(), string.Join(" " + Comparaison + " ", Where.Select(f => f.Name + (f.IsNull ? " IS NULL" : " = " + f.SqlValue))));
        }
    }

    /// <summary>
    /// INSERT, ou UPDATE quand la ligne existe : par sa clé, sinon par ses colonnes no_*, sinon par la clé primaire de la table
    /// </summary>
    public class InstInsToUpdate : InstructionInsert
    {
        public InstInsToUpdate()
        {
        }

        public InstInsToUpdate(string Table, Fields Fields) : base(Table, Fields)
        {
        }

        public InstInsToUpdate(string Table, params Field[] Fields) : base(Table, Fields)
        {
        }

        protected internal override string _SqlQuery()
        {
            // The row is identified by a non-empty key other than Field.Nil; failing that, by
            // every no_* field that has a value; failing that, by the fields that are primary key
            // columns. Example: article with no_article empty, no_famille 3 and libelle is
            // identified by no_famille.
            string key = _Fields.ValeurChamp(KeyName);
            List<Field> identity = key != null && key != "" && key != Field.Nil
                ? _Fields.Where(f => f.Name.Equals(KeyName, StringComparison.OrdinalIgnoreCase)).ToList()
                : _Fields.Where(f => f.Name.StartsWith("no_", StringComparison.OrdinalIgnoreCase) && !f.IsNull && f.Value != "").ToList();
            if (identity.Count == 0)
                identity = _Fields.Where(f => _Operation.PrimaryKey(Table).Contains(f.Name.ToLower())).ToList();
            if (identity.Count > 0)
            {
                // Non-null primary key fields not yet in the identity are added, so the match also
                // covers the primary key.
                identity.AddRange(_Fields.Where(f => !identity.Contains(f) && !f.IsNull && _Operation.PrimaryKey(Table).Contains(f.Name.ToLower())));
                string where = string.Join(" AND ", identity.Select(f => f.Name + " = " + f.SqlValue));
                string set = string.Join(", ", _Fields.Except(identity).Where(f => !f.Name.Equals(KeyName, StringComparison.OrdinalIgnoreCase)).Select(f => f.Name + " = " + f.SqlValue));
                bool hasKey = _Operation.HasColumn(Table, KeyName);
                // With nothing to set, a SELECT tests for the row; otherwise the UPDATE itself is
                // the test, and RETURNING gives the key, or 1 when the table has no key column. It
                // updates every matching row, and Scalar keeps the first value returned.
                string update = set == "" ? string.Format("SELECT {0} FROM {1} WHERE {2}", hasKey ? KeyName : "1", Table, where)
                    : string.Format("UPDATE {0} SET {1} WHERE {2}{3}", Table, set, where, hasKey ? " RETURNING " + KeyName : " RETURNING 1");
                object existing = _Operation.Scalar(update);
                // A found row ends the work: its key comes back as a literal SELECT for _WriteSql,
                // or, without a key column, null, so no further query runs and no key is recorded.
                if (existing != null)
                    return hasKey ? string.Format("SELECT '{0}'", StringSQL.AddSlash(Convert.ToString(existing))) : null;
            }
            // No identity or no matching row: an INSERT is built instead, drawing a new key if
            // needed.
            return base._SqlQuery();
        }
    }

    /// <summary>
    /// Écriture d'un article : mise à jour s'il existe, création sinon
    /// </summary>
    public class InstArticle : InstInsToUpdate
    {
        public InstArticle()
        {
        }

        public InstArticle(Fields Fields) : base("article", Fields)
        {
        }
    }

    /// <summary>
    /// INSERT ou UPDATE selon la présence de la ligne
    /// </summary>
    public class InstructionIU : InstInsToUpdate
    {
        public InstructionIU()
        {
        }

        public InstructionIU(string Table, Field[] Fields) : base(Table, Fields)
        {
        }
    }

    /// <summary>
    /// DELETE de la ligne no_&lt;table&gt; = Numero
    /// </summary>
    public class InstructionDelete : Instruction
    {
        [XmlAttribute]
        public string Numero { get; set; }

        public InstructionDelete()
        {
        }

        public InstructionDelete(string Table, string Numero) : base(Table, null)
        {
            this.Numero = Numero;
        }

        protected internal override string _SqlQuery()
        {
            // Removes the row whose no_<table> equals Numero; KnownKey stays null, so child
            // instructions get no key.
            return string.Format("DELETE FROM {0} WHERE {1} = '{2}'", Table, KeyName, StringSQL.AddSlash(Numero));
        }
    }

    /// <summary>
    /// Suppression logique : Envoi met la ligne en quarantaine, Recieve l'en sort
    /// </summary>
    public class InstructionQuarantaine : InstructionDelete
    {
        [XmlAttribute]
        public TypeQuarantaine Type { get; set; }

        public InstructionQuarantaine()
        {
        }

        public InstructionQuarantaine(string Table, string Numero, TypeQuarantaine Type) : base(Table, Numero)
        {
            this.Type = Type;
        }

        protected internal override string _SqlQuery()
        {
            // Envoi writes 1 and any other Type writes 0; the row itself stays in the table.
            return string.Format("UPDATE {0} SET quarantaine = {1} WHERE {2} = '{3}'", Table, Type == TypeQuarantaine.Envoi ? 1 : 0, KeyName, StringSQL.AddSlash(Numero));
        }
    }

    /// <summary>
    /// DELETE des lignes de liaison Champ = Numero
    /// </summary>
    public class InstDeleteLien : Instruction
    {
        [XmlAttribute]
        public string Numero { get; set; }

        [XmlAttribute]
        public string Champ { get; set; }

        public InstDeleteLien()
        {
        }

        public InstDeleteLien(string Table, string Numero, string Champ) : base(Table, null)
        {
            this.Numero = Numero;
            this.Champ = Champ;
        }

        protected internal override string _SqlQuery()
        {
            // Champ names the filtered column, so every row holding Numero there is removed.
            return string.Format("DELETE FROM {0} WHERE {1} = '{2}'", Table, Champ, StringSQL.AddSlash(Numero));
        }
    }
}
