/*
 * Holds the 1-n rows of a table that belong to a parent object, behind ITClassWrites and IList. A
 * Model item supplies the table name, alias, joins and columns. ExecuteReader builds one SELECT
 * from it plus Conditions, creates one item per row through NewItem, then reads each nested
 * collection the items added to the shared list. Writing gathers the instructions of items that
 * need one. _Modifier records changes to the list itself, while the items track their own edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace GestionBase.ClassWrite
{
    /// <summary>
    /// Les lignes 1-n d'une table liées à un objet : lues par leur condition, écrites une à une
    /// </summary>
    [Obsolete]
    public abstract class TClassWrites : ITClassWrites
    {
        protected readonly List<TClassWrite> _Items = new List<TClassWrite>();
        private string _Conditions = "";
        /// <summary>
        /// Set by structural changes to the list (add, insert, remove, replace, clear,
        /// Implementation). Reset by ExecuteReader and ForceNew.
        /// </summary>
        private bool _Modifier;

        /// <summary>
        /// Un élément vide, qui décrit la table
        /// </summary>
        protected abstract TClassWrite Model { get; }

        protected abstract TClassWrite NewItem();

        [field: NonClone]
        public SQLDirectReader Traitment { get; set; }

        public string Conditions
        {
            get { return _Conditions; }
            set { _Conditions = value; }
        }

        /// <summary>
        /// These forward to the model. AliasTable set here is also copied onto each item that
        /// ExecuteReader creates.
        /// </summary>
        public string AliasTable { get { return Model.AliasTable; } set { Model.AliasTable = value; } }
        public string Jointure { get { return Model.Jointure; } set { Model.Jointure = value; } }
        public string AddOn { get { return Model.AddOn; } set { Model.AddOn = value; } }
        public string AddJoin { get { return Model.AddJoin; } set { Model.AddJoin = value; } }
        /// <summary>
        /// Des lignes ont été ajoutées ou retirées, ou une ligne a été modifiée
        /// </summary>
        public bool Modifier => _Modifier || _Items.Any(i => i.Modifier);
        public List<ChampTCW> ListChamps => Model.ListChamps;
        public Instruction Instruction => null;

        public bool IsCreateInstruction() => _Modifier || _Items.Any(i => i.IsCreateInstruction());
        public bool IsGetModif() => _Modifier || _Items.Any(i => i.IsGetModif());
        public string GetNameTable() => Model.GetNameTable();
        public string GetAliasTable() => Model.GetAliasTable();
        public string ReturnLien(string LienRef) => Model.ReturnLien(LienRef);
        /// <summary>
        /// Traitment must be set before reading, because its connection is the one queried.
        /// </summary>
        public IDbConnection GetConnection() => Traitment.SQLConnection;
        public bool IsChamp(string champ) => Model.ListChamps.Any(c => string.Equals(c.Name, champ, StringComparison.OrdinalIgnoreCase));

        // Les lignes 1-n ne se joignent pas à la requête de leur objet : elles ont la leur
        public string SqlChamp() => "";
        public string SqlJoin(ref int Cpt) => "";
        public string SqlJoin(string TableLien, string No_Lien, ref int Cpt) => "";

        public void Construction(IDataReader Reader, HashTableClone ListeChampRequete, List<ITClassWrites> ListSDs)
        {
        }

        public Instructions InstructionWrite()
        {
            Instructions instructions = new Instructions();
            foreach (TClassWrite item in _Items)
                if (item.IsCreateInstruction())
                    instructions.Add(item.InstructionWrite());
            return instructions;
        }

        public void ForceNew()
        {
            _Modifier = false;
            foreach (TClassWrite item in _Items)
                item.ForceNew();
        }

        public void Read(string Conditions)
        {
            // Replaces the stored condition, then reloads. The list is emptied even when the query
            // returns no rows.
            _Conditions = Conditions;
            ExecuteReader();
        }

        /// <summary>
        /// Une ligne lue par élément, puis les lignes 1-n de chaque élément
        /// </summary>
        public void ExecuteReader()
        {
            int cpt = 1;
            // TrimEnd removes the trailing comma and spaces from the model's column list. Columns
            // "a.x, a.y, " with condition "no_modele = 5" give SELECT a.x, a.y FROM <join> WHERE
            // no_modele = 5.
            string sql = "SELECT " + Model.SqlChamp().TrimEnd(' ', ',') + " FROM " + Model.SqlJoin(ref cpt) + " WHERE " + _Conditions;
            // Nested collections that items register while being built. They are read only after
            // this query has finished.
            List<ITClassWrites> childs = new List<ITClassWrites>();
            // Emptied and reset before reading, so the list holds exactly what the query returns
            // and reads as unmodified.
            _Items.Clear();
            _Modifier = false;
            SQLDirectReader reader = new SQLDirectReader(GetConnection(), sql);
            reader.DatasTraitment += (source, result) =>
            {
                // The column map is resolved once per result from the model and shared by every
                // item built from its rows.
                HashTableClone columns = Model.GetListeChampRequete(result.Query.Query);
                while (result.DataReader.Read())
                {
                    source.CancelCheck();
                    TClassWrite item = NewItem();
                    // Each item takes the model's alias, the one the query was built with.
                    item.AliasTable = Model.AliasTable;
                    item.Construction(result.DataReader, columns, childs);
                    _Items.Add(item);
                }
            };
            reader.Execute(Traitment);
            // Children run after the parent query completes and are given this collection's
            // Traitment, so a TClassWrites child reads through the same connection.
            foreach (ITClassWrites child in childs)
            {
                child.Traitment = Traitment;
                Traitment.CancelCheck();
                child.ExecuteReader();
            }
        }

        /// <summary>
        /// Reprend les éléments d'une autre liste
        /// </summary>
        public void Implementation(TClassWrites ClassWrites)
        {
            // The other list's item references are shared, not copied, and the list is flagged as
            // modified.
            _Items.Clear();
            _Items.AddRange(ClassWrites._Items);
            _Modifier = true;
        }

        public object CloneLecture()
        {
            // MemberwiseClone would leave the clone sharing _Items with the original. The readonly
            // field is therefore set through reflection to a new list of each item's CloneLecture.
            TClassWrites clone = (TClassWrites)MemberwiseClone();
            typeof(TClassWrites).GetField("_Items", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(clone, _Items.Select(i => (TClassWrite)i.CloneLecture()).ToList());
            return clone;
        }

        public object Clone() => AutoObject.StaticClone(this);
        public object Clone(Hashtable Analyse) => AutoObject.StaticClone(Analyse, this);
        public int CompareTo(object obj) => AutoObject.StaticCompareTo(this, obj);
        public int CompareTo(Hashtable Analyse, object obj) => CompareTo(obj);

        #region IList
        public object this[int index] { get { return _Items[index]; } set { _Items[index] = (TClassWrite)value; _Modifier = true; } }
        public int Count => _Items.Count;
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public object SyncRoot => _Items;
        public bool IsSynchronized => false;
        public int Add(object value) { _Items.Add((TClassWrite)value); _Modifier = true; return _Items.Count - 1; }
        public void Clear() { _Items.Clear(); _Modifier = true; }
        public bool Contains(object value) => _Items.Contains(value as TClassWrite);
        public int IndexOf(object value) => _Items.IndexOf(value as TClassWrite);
        public void Insert(int index, object value) { _Items.Insert(index, (TClassWrite)value); _Modifier = true; }
        /// <summary>
        /// _Modifier is set only when an item was actually removed, so removing an absent value
        /// leaves the flag unchanged.
        /// </summary>
        public void Remove(object value) { _Modifier |= _Items.Remove(value as TClassWrite); }
        public void RemoveAt(int index) { _Items.RemoveAt(index); _Modifier = true; }
        public void CopyTo(Array array, int index) => ((ICollection)_Items).CopyTo(array, index);
        IEnumerator IEnumerable.GetEnumerator() => _Items.GetEnumerator();
        #endregion
    }

    /// <summary>
    /// The typed collection: it keeps one T as the model, creates a new T per row read, and offers
    /// a typed indexer and enumerator over the same items.
    /// </summary>
    [Obsolete]
    public class TClassWrites<T> : TClassWrites, IEnumerable<T> where T : TClassWrite, new()
    {
        private readonly T _Model = new T();

        protected override TClassWrite Model => _Model;

        protected override TClassWrite NewItem() => new T();

        public TClassWrites()
        {
        }

        /// <summary>
        /// Hides the base indexer with a read-only typed one; assignment by index still goes
        /// through the base object indexer.
        /// </summary>
        public new T this[int index] => (T)_Items[index];

        public void Add(T item) => base.Add(item);

        /// <summary>
        /// Cast throws during enumeration if an item added through the object interface is a
        /// TClassWrite but not a T.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => _Items.Cast<T>().GetEnumerator();
    }
}
