/*
 * Maps an object's non-public instance fields to database columns by name prefix and uses that map
 * both to read rows and to write them back. The constructor collects the fields once: _I_ marks
 * the id column and is kept first in _ListChamps, _C_ an ordinary column, _U_ a column read
 * through UPPER, and fields holding other ITClassWrite objects become nested objects. Reading
 * needs Traitment set; Read then builds one SELECT joining the nested objects, fills fields row by
 * row in Construction, and runs queued child collections afterwards with their own queries.
 * InstructionWrite turns field values into an insert or update and recurses into nested objects.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Data;
using System.Collections.Generic;

using RepGestionBase.Replication;
using RepGestionSQL;
using RepCommon;

using logger;
using TemplateObjet;

namespace GestionBase.ClassWrite
{
    [Obsolete()]
    public abstract class TClassWrite : ITClassWrite, TemplateObjet.IAutoObject, ICloneable, IComparable
    {
        #region Attibut interne
        #region Conditions
        /// <summary>
        /// Placed after WHERE as is by ExecuteReader, so it must be a non-empty SQL condition.
        /// </summary>
        private string _Conditions = "";
        public string Conditions
        {
            get { return _Conditions; }
            set { _Conditions = value; }
        }
        #endregion
        #region AliasTable
        private string _AliasTable = "";
        #endregion
        #region Jointure
        /// <summary>
        /// Join keyword used when this object is joined under a parent.
        /// </summary>
        private string _Jointure = "LEFT";
        #endregion
        #region AddJoin
        private string _AddJoin = "";
        #endregion
        #region AddOn
        /// <summary>
        /// Replaces the generated ON condition when this object is joined, and is added to the
        /// WHERE with AND when this object is the root of the read.
        /// </summary>
        private string _AddOn = "";
        #endregion
        #endregion
        #region Attibut reflection
        #region Type
        [NonClone()]
        private Type _Type;
        #endregion
        #region _No_FieldInfo
        [NonClone()]
        private FieldInfo _No_FieldInfo;
        #endregion
        #region ListeFieldInfos
        [NonClone()]
        private FieldInfo[] _ListeFieldInfos;
        #endregion
        #region ListChamps
        protected internal List<ChampTCW> _ListChamps = null;
        public List<ChampTCW> ListChamps
        {
            get { return _ListChamps; }
        }
        #endregion
        #endregion
        #region InstructionsToRender
        /// <summary>
        /// Queued instructions are attached to the next list passed to OnInstructionsRendered and
        /// then dropped.
        /// </summary>
        public Instructions InstructionsToRender;
        #endregion
        #region Event InstructionsRendered
        public event InstructionsRenderedEventHandler InstructionsRendered;

        public void AddInstructionsToRender(Instruction Instruction)
        {
            if (InstructionsToRender == null)
                InstructionsToRender = new Instructions();

            InstructionsToRender.Add(Instruction);
        }
        #endregion

        #region Traitment
        [NonClone()]
        internal SQLDirectReader _Traitment;

        public SQLDirectReader Traitment
        {
            get { return _Traitment; }
            set { _Traitment = value; }
        }
        #endregion
        #region utilisé lors de la generation des instructions
        #region _ListClass

        [NonClone()]
        protected internal List<ITClassWrite> _ListClass = null;

        #endregion
        #region _Instruction
        protected internal Instruction _Instruction = null;
        public Instruction Instruction
        {
            get
            {
                return _Instruction;
            }
        }
        #region Attibut predefinis
        #region No_Interne
        /// <summary>
        /// Reads the _I_ field found by the constructor; a type without one throws UEG_Exception
        /// naming the type.
        /// </summary>
        public virtual string No_Interne
        {
            get
            {
                if (_No_FieldInfo != null)
                    return (string)_No_FieldInfo.GetValue(this);
                else
                    throw new UEG_Exception(16777247, new object[] { _Type.ToString() });
            }
        }
        public virtual string Champ_No_Interne
        {
            // Strips the _I_ prefix from the id field's name: _I_No_LibTaille gives No_LibTaille.
            get { return _No_FieldInfo.Name.Substring(DebutNoInterne.Length); }
        }
        #endregion
        #region _Modifier
        protected internal bool _Modifier = false;
        public bool Modifier
        {
            get
            {
                return _Modifier;
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
        #region Constructeur
        public TClassWrite()
        {
            _Type = GetType();
            _ListeFieldInfos = _Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            _ListChamps = ListeDesChamps();
            // Nested objects are taken from field values at this moment, so only those created by
            // field initializers, which run before this constructor, are found; fields assigned
            // later in a derived constructor are not in _ListClass.
            _ListClass = GetITClassWrite();
            // Relies on the id field being first in _ListChamps; an empty list throws here, and a
            // type without an _I_ field gets null, which No_Interne then reports.
            _No_FieldInfo = _Type.GetField(DebutNoInterne + _ListChamps[0].Name, BindingFlags.Instance | BindingFlags.NonPublic);
        }
        #endregion
        #region ChampDefinition
        protected const string DebutChamp = "_C_";
        protected const string DebutUChamp = "_U_"; // upper
        protected const string DebutNoInterne = "_I_";
        #endregion
        #region Méthodes virtuelles
        #region IsGetModif
        /// <summary>
        /// True when this object or any nested object in _ListClass, recursively, has a changed
        /// property.
        /// </summary>
        public virtual bool IsGetModif()
        {
            if (_Modifier)
                return true;
            foreach (GestionBase.ClassWrite.ITClassWrite lClassWrite in _ListClass)
                if (lClassWrite.IsGetModif()) return true;
            return false;
        }
        #endregion
        #region IsCreateInstruction
        /// <summary>
        /// A null id throws; a change or an empty id (row still to insert) returns true; otherwise
        /// true as soon as one nested object needs writing.
        /// </summary>
        public virtual bool IsCreateInstruction() // permet de savoir si la TClassWrite a quelque chose a sauvegarder (interne,externe)
        {
            if (No_Interne == null)
                throw new UEG_Exception(16777351);
            if (_Modifier || No_Interne.Length == 0)
                return true;
            foreach (ITClassWrite lClassWrite in _ListClass)
                if (lClassWrite != null) if (lClassWrite.IsCreateInstruction())
                        return true;
            return false;
        }
        #endregion
        /// <summary>
        /// Drops the first letter of the type name and lower-cases the rest: TLibTaille gives
        /// libtaille.
        /// </summary>
        public virtual string GetNameTable() { return _Type.Name.Substring(1).ToLower(); }
        #region BuildChampsSql

        /// <summary>
        /// Each column is followed by ", ", which ExecuteReader trims; with alias libtaille, id
        /// No_LibTaille and a _U_ Libelle the text is "libtaille.no_libtaille,
        /// UPPER(libtaille.libelle), ".
        /// </summary>
        protected internal string BuildChampsSql(string Alias)
        {
            string Champs = "";
            for (int c = 0; c < _ListChamps.Count; c++)
                if (_ListChamps[c].Upper)
                    Champs += string.Format("UPPER({0}.{1}), ", Alias, _ListChamps[c].Name.ToLower());
                else
                    Champs += string.Format("{0}.{1}, ", Alias, _ListChamps[c].Name.ToLower()); 
            return Champs;
        }
        #endregion
        #region ListeDesChamps
        public List<ChampTCW> ListeDesChamps()
        {
            List<ChampTCW> result = new List<ChampTCW>();
            // _C_ and _U_ fields are appended in reflection order while each _I_ field is inserted
            // at index 0, so with several _I_ fields the last one seen becomes the id.
            foreach (FieldInfo lFieldInfo in _ListeFieldInfos)
            {
                if (lFieldInfo.Name.Substring(0, 3) == DebutChamp)
                    result.Add(new ChampTCW(lFieldInfo.Name.Substring(3), lFieldInfo));
                if (lFieldInfo.Name.Substring(0, 3) == DebutUChamp)
                    result.Add(new ChampTCW(lFieldInfo.Name.Substring(3), lFieldInfo, true));
                else if (lFieldInfo.Name.Substring(0, 3) == DebutNoInterne)
                    result.Insert(0, new ChampTCW(lFieldInfo.Name.Substring(3), lFieldInfo));
            }
            return result;
        }
        #endregion
        /// <summary>
        /// Every AutoCalCul starts each write with no links.
        /// </summary>
        public virtual void AutoClean()
        {
            foreach (AutoCalCul lAutoCalCul in _AutoCalCul)
                lAutoCalCul.Liens.Clear();
        }
        #region ToString
        public override string ToString()
        {
            string result = "ClassWrite : no_interne = " + No_Interne.ToString() + " eventadd : ";

            if (InstructionsRendered == null)
                result += "no";
            else
                result += "yes";

            return result;
        }
        #endregion


        /// <summary>
        /// An instruction is built only when IsCreateInstruction says so: an insert carrying
        /// _AutoCalCul for an empty id, otherwise an update keyed on the id. Pending
        /// InstructionsToRender and nested objects' instructions then go into that instruction's
        /// own list; with nothing to save they go into the returned list directly.
        /// </summary>
        public virtual Instructions InstructionWrite()
        {
            AutoClean();
            Instructions li = new Instructions();
            if (this.IsCreateInstruction()) // true pour les changements
            {
                Fields lChamps = new Fields();
                AutoFields(lChamps);
                Instruction instruction = null;
                if (this.No_Interne.Length == 0)
                    instruction = new InstructionInsert(this.GetNameTable(), lChamps, _AutoCalCul);
                else
                {
                    lChamps.Add(new Field(_ListChamps[0].Name, this.No_Interne));
                    instruction = new InstructionUpdate(this.GetNameTable(), lChamps, this.No_Interne);
                }
                this._Instruction = instruction;
                li.Add(instruction);

                #region Event
                OnInstructionsRendered(instruction.Instructions);


                this.InsertList(instruction.Instructions);
                #endregion
            }
            else
            {
                #region Event
                OnInstructionsRendered(li);

                this.InsertList(li);
                #endregion
            }
            return li;
        }

        public void OnInstructionsRendered(Instructions List)
        {
            if (InstructionsToRender != null)
                List.Add(InstructionsToRender);
            InstructionsToRender = null; // rendues une seule fois

            if (InstructionsRendered != null)
                InstructionsRendered.Invoke(this, new InstructionsRenderedEventArgs(List));
        }

        /// <summary>
        /// Walks current field values rather than _ListClass, so nested objects assigned after
        /// construction or marked NonReaded are written too, while NonWrited fields are skipped;
        /// each one needing a save appends its own InstructionWrite result.
        /// </summary>
        protected void InsertList(Instructions Instructions)
        {
            List<ITClassWrite> ListToInsert = new List<ITClassWrite>();
            foreach (FieldInfo lFieldInfo in _ListeFieldInfos)
            {
                object Value = lFieldInfo.GetValue(this);
                if (Value is ITClassWrite && (lFieldInfo.GetCustomAttributes(typeof(NonWrited), false).Length == 0))
                    ListToInsert.Add(Value as ITClassWrite);
            }
            foreach (ITClassWrite lClassRead in ListToInsert)
                if (lClassRead.IsCreateInstruction())
                    Instructions.Add(lClassRead.InstructionWrite());
        }
        #region Auto

        /// <summary>
        /// Called once per row of the joined result. Fields are filled only while the id is null or
        /// empty, so the first row fills the object and later rows only reach nested objects. A
        /// child collection is queued once in ListSDs, only when the id is neither empty nor %nil%;
        /// for a parent with id 42, id column No_Theme and a collection aliased thememodele the
        /// condition is thememodele.No_Theme = '42'. Single nested objects are filled from the same
        /// row.
        /// </summary>
        public virtual void Construction(IDataReader Reader, TemplateObjet.HashTableClone ListeChampRequete, List<ITClassWrites> ListSDs)
        {
            string lNoInterne = No_Interne;

            if (lNoInterne == null || lNoInterne == "")
                AutoRemplisage(Reader, ListeChampRequete);
            foreach (ITClassWrite lClassRead in _ListClass)
                if (lClassRead is ITClassWrites)
                {
                    if (ListSDs.IndexOf(lClassRead as ITClassWrites) < 0 && No_Interne != string.Empty && No_Interne != "%nil%")
                    {
                        (lClassRead as ITClassWrites).Conditions = string.Format("{2}.{1} = '{0}'", No_Interne, _ListChamps[0].Name, lClassRead.GetAliasTable());
                        ListSDs.Add(lClassRead as ITClassWrites);
                    }
                }
                else
                    lClassRead.Construction(Reader, ListeChampRequete, ListSDs);
        }
        /// <summary>
        /// Maps each SELECT expression, upper-cased, to its position: "SELECT a.x, UPPER(a.y) FROM
        /// a" gives A.X → 0 and UPPER(A.Y) → 1. It expects the text to start with SELECT, cuts at
        /// the first " FROM " and splits on every comma.
        /// </summary>
        protected internal TemplateObjet.HashTableClone GetListeChampRequete(string SqlRequete)
        {
                string lSqlRequete = SqlRequete.ToUpper();
                lSqlRequete = lSqlRequete.Substring(0, lSqlRequete.ToUpper().IndexOf(" FROM "));
                lSqlRequete = lSqlRequete.Remove(0, "SELECT".Length);
                string[] Champs = lSqlRequete.Split(new char[] { ',' });
                TemplateObjet.HashTableClone ListeChampRequete = new TemplateObjet.HashTableClone();
                int i = 0;
                foreach (string Champ in Champs)
                {
                    ListeChampRequete.Add(Champ.Trim(), i);
                    i++;
                }
                return ListeChampRequete;
        }


        /// <summary>
        /// Tries ALIAS.NAME, then UPPER(ALIAS.NAME), the two shapes BuildChampsSql produces; if
        /// neither key exists the cast of the missing value fails and the exception leaves this
        /// method.
        /// </summary>
        public int GetIndex(string Donnee, TemplateObjet.HashTableClone ListeChampRequete)
        {
            string Champ_Evaluer = this.GetAliasTable() + "." + Donnee;
            try
            {
                object Result = ListeChampRequete[Champ_Evaluer.ToUpper()];
                if (Result != null)
                    return (int)Result;
                else
                    return (int)ListeChampRequete[string.Format("UPPER({0})", Champ_Evaluer.ToUpper())];
            }
            catch
            {
                return (int)ListeChampRequete[string.Format("UPPER({0})", Champ_Evaluer.ToUpper())];
            }
        }

        /// <summary>
        /// Values are set through reflection, bypassing the setters, so a read never raises
        /// _Modifier; any field type not listed throws UEG_Exception.
        /// </summary>
        protected virtual void AutoRemplisage(IDataReader Reader, TemplateObjet.HashTableClone ListeChampRequete)
        {
            foreach (ChampTCW lChamp in _ListChamps)
            {
                FieldInfo lFieldInfo = lChamp.FieldInfo;
                int lIndex = GetIndex(lChamp.Name, ListeChampRequete);
                if (lFieldInfo != null)
                {
                    if (lFieldInfo.FieldType == typeof(string))
                    {
                        // A null string becomes the marker %nil%, which ReadOk and Construction
                        // treat as no row.
                        string result = Reader.IsDBNull(lIndex) ? "%nil%" : Reader.GetString(lIndex);
                        lFieldInfo.SetValue(this, result);
                    }
                    else if (lFieldInfo.FieldType.IsArray)
                    {

                        // A null array column leaves the field unchanged.
                        if (!Reader.IsDBNull(lIndex))
                            lFieldInfo.SetValue(this, Reader.GetValue(lIndex));
                    }
                    else if (lFieldInfo.FieldType == typeof(int))
                    {
                        lFieldInfo.SetValue(this, Reader.GetInt32(lIndex));
                    }
                    else if (lFieldInfo.FieldType == typeof(long))
                        lFieldInfo.SetValue(this, Reader.GetInt64(lIndex));
                    else if (lFieldInfo.FieldType == typeof(decimal))
                        lFieldInfo.SetValue(this, Reader.GetDecimal(lIndex));
                    else if (lFieldInfo.FieldType == typeof(TimeSpan))
                        lFieldInfo.SetValue(this, (TimeSpan)Reader.GetValue(lIndex));
                    else if (lFieldInfo.FieldType == typeof(DateTime))
                    {
                        // A null date becomes DateTime.MinValue, which AutoFields writes back as
                        // %nil%.
                        if (!Reader.IsDBNull(lIndex))
                            lFieldInfo.SetValue(this, Reader.GetDateTime(lIndex));
                        else
                            lFieldInfo.SetValue(this, DateTime.MinValue);
                    }
                    else if (lFieldInfo.FieldType == typeof(short))
                        lFieldInfo.SetValue(this, Reader.GetInt16(lIndex));
                    else if (lFieldInfo.FieldType == typeof(byte))
                        lFieldInfo.SetValue(this, Reader.GetByte(lIndex));
                    else if (lFieldInfo.FieldType == typeof(bool))
                        lFieldInfo.SetValue(this, Reader.GetBoolean(lIndex));
                    else if (lFieldInfo.FieldType == typeof(double))
                        lFieldInfo.SetValue(this, Reader.GetDouble(lIndex));
                    else if (lFieldInfo.FieldType == typeof(float))
                        lFieldInfo.SetValue(this, Reader.GetFloat(lIndex));
                    else if (lFieldInfo.FieldType == typeof(TypeQuarantaine))
                        lFieldInfo.SetValue(this, (TypeQuarantaine)Reader.GetInt32(lIndex));
                    else throw new UEG_Exception(16777245);

                }
            }
        }
        #endregion
        #region AutoFields
        public virtual void AutoFields(Fields fields)
        {
          
            AutoFields(fields, _ListChamps);
        }
        /// <summary>
        /// Converts each listed field to a Field in list order, so the id comes first; null becomes
        /// a null long?, arrays a NumField, numbers, dates and times go through StringSQL, and a
        /// bool through ToString gives True or False. Any other type throws UEG_Exception.
        /// </summary>
        protected internal void AutoFields(Fields fields, List<ChampTCW> ListeChamps)
        {
            foreach (ChampTCW lChamp in ListeChamps)
            {
                FieldInfo lFieldInfo = lChamp.FieldInfo;
                if (lFieldInfo != null)
                {
                    object Value = lFieldInfo.GetValue(this);
                    if (Value == null)
                        fields.Add(new Field(lChamp.Name, (long?)null));
                    else if (lFieldInfo.FieldType == typeof(string))
                        fields.Add(new Field(lChamp.Name, (string)Value));
                    else if (lFieldInfo.FieldType.IsArray)
                        fields.Add(new NumField(lChamp.Name, StringSQL.FormatSQLNumericArray((Array)Value)));
                    else if (lFieldInfo.FieldType == typeof(int))
                        fields.Add(new Field(lChamp.Name, Value.ToString()));
                    else if (lFieldInfo.FieldType == typeof(Int64))
                        fields.Add(new Field(lChamp.Name, Value.ToString()));
                    else if (lFieldInfo.FieldType == typeof(short))
                        fields.Add(new Field(lChamp.Name, Value.ToString()));
                    else if (lFieldInfo.FieldType == typeof(byte))
                        fields.Add(new Field(lChamp.Name, Value.ToString()));
                    else if (lFieldInfo.FieldType == typeof(bool))
                        fields.Add(new Field(lChamp.Name, Value.ToString()));
                    else if (lFieldInfo.FieldType == typeof(double))
                        fields.Add(new Field(lChamp.Name, StringSQL.FormatSQLDouble((double)Value)));
                    else if (lFieldInfo.FieldType == typeof(decimal))
                        fields.Add(new Field(lChamp.Name, StringSQL.FormatSQLDecimal((decimal)Value)));
                    else if (lFieldInfo.FieldType == typeof(TimeSpan))
                        fields.Add(new Field(lChamp.Name, StringSQL.FormatSQLTime((TimeSpan)Value)));
                    else if (lFieldInfo.FieldType == typeof(DateTime))
                    {
                        DateTime date = (DateTime)Value;
                        if (date == DateTime.MinValue)
                            fields.Add(new Field(lChamp.Name, "%nil%"));
                        else
                            fields.Add(new Field(lChamp.Name, StringSQL.FormatSQLDateTime(date)));
                    }
                    else if (lFieldInfo.FieldType == typeof(float))
                        fields.Add(new Field(lChamp.Name, StringSQL.FormatSQLDouble((float)Value)));
                    else if (lFieldInfo.FieldType == typeof(TypeQuarantaine))
                        fields.Add(new Field(lChamp.Name, ((int)Value).ToString()));
                    
                    else throw new UEG_Exception(16777245);
                }
            }
        }
        #endregion
        #region GetITClassWrite
        /// <summary>
        /// Fields marked NonReaded are left out, so they take no part in reads, joins, IsGetModif
        /// or ForceNew.
        /// </summary>
        protected List<ITClassWrite> GetITClassWrite()
        {
            List<ITClassWrite> ListITClassWrite = new List<ITClassWrite>();
            foreach (FieldInfo lFieldInfo in _ListeFieldInfos)
                if ((lFieldInfo.GetValue(this) is ITClassWrite) && (lFieldInfo.GetCustomAttributes(typeof(NonReaded), false).Length == 0))
                    ListITClassWrite.Add(lFieldInfo.GetValue(this) as ITClassWrite);
            return ListITClassWrite;
        }
        #endregion
        #region SQLChamp
        /// <summary>
        /// Own columns plus those of every single nested object, recursively; collections are read
        /// by their own queries and add none.
        /// </summary>
        public virtual string SqlChamp()
        {
            string Champs = BuildChampsSql(this.GetAliasTable());
            foreach (ITClassWrite lClassWrite in _ListClass)
                if (!(lClassWrite is ITClassWrites))
                    Champs += lClassWrite.SqlChamp();
            return Champs;
        }
        #endregion
        #region ReturnLien
        /// <summary>
        /// Gives the join column: LienRef lower-cased when this object has a field of that name,
        /// ignoring case, otherwise this object's own id column; a parent id No_Theme joined to a
        /// TTheme gives no_theme.
        /// </summary>
        public string ReturnLien(string LienRef)
        {
            foreach (ChampTCW lChamp in _ListChamps)
                if (lChamp.Name.ToLower() == LienRef.ToLower())
                    return LienRef.ToLower();
            return _ListChamps[0].Name.ToLower();

        }
        #endregion
        #region SQLJoin
        /// <summary>
        /// Builds "&lt;Jointure&gt; JOIN table [AS alias] ON(parent.col = alias.col) " and then the
        /// joins of its own nested objects with itself as parent, e.g. "LEFT JOIN theme
        /// ON(thememodele.no_theme = theme.no_theme) ". A non-empty AddOn replaces the ON
        /// condition; Cpt grows by one per table joined.
        /// </summary>
        public virtual string SqlJoin(string TableLien, string No_Lien, ref int Cpt)
        {
            string From = GetNameTable();

            if (_AliasTable.Length != 0)
                From += " AS " + _AliasTable;
            string Join = "";
            string On ="";
            if (_AddOn == "")
                 On = string.Format("{0}.{1} = {2}.{1}", TableLien, ReturnLien(No_Lien), GetAliasTable());
            else
            {
                On = _AddOn;
            }
           
            Join = string.Format("{1} JOIN {0} ON({2}) ", From, _Jointure,On);
                            
            Cpt++;
            foreach (ITClassWrite lClassWrite in _ListClass)
                if (!(lClassWrite is ITClassWrites))
                    Join += lClassWrite.SqlJoin(GetAliasTable(), _ListChamps[0].Name.ToLower(), ref Cpt);
            return Join;
        }

        /// <summary>
        /// Root form: the table and alias with no join keyword, followed by the nested objects'
        /// joins.
        /// </summary>
        public virtual string SqlJoin( ref int Cpt)
        {
            string From = GetNameTable();

            if (_AliasTable.Length != 0)
                From += " AS " + _AliasTable;
            string Join = string.Format("{0} ", From);

            Cpt++;
            foreach (ITClassWrite lClassWrite in _ListClass)
                if (!(lClassWrite is ITClassWrites))
                    Join += lClassWrite.SqlJoin(GetAliasTable(), _ListChamps[0].Name.ToLower(), ref Cpt);
            return Join;
        }
        #region AddJoin
        public virtual string AddJoin
        {
            get { return _AddJoin; }
            // Setting null throws from ToLower; the text is placed right after the root table in
            // ExecuteReader.
            set { _AddJoin = value.ToLower(); }
        }
        #endregion
        #region AddOn
        public virtual string AddOn
        {
            get { return _AddOn; }
            set { _AddOn = value.ToLower(); }
        }
        #endregion
        #region Jointure
        public virtual string Jointure
        {
            get { return _Jointure; }
            set { _Jointure = value.ToUpper(); }
        }
        #endregion
        #endregion
        #region ExecuteReader
        /// <summary>
        /// Builds SELECT &lt;columns&gt; FROM &lt;table&gt; &lt;AddJoin&gt; &lt;joins&gt; WHERE
        /// &lt;Conditions&gt; [AND (AddOn)]; Cpt counts the root plus each joined table, so a root
        /// with one joined child ends at 2.
        /// </summary>
        public virtual void ExecuteReader()
        {
            lock (this)
            {

                #region Création de la requete
                string From = GetNameTable();

                if (_AliasTable.Length != 0)
                    From += " AS " + _AliasTable;
                string Champs = BuildChampsSql(this.GetAliasTable());
                string Join = "";
                int Cpt = 1;
                foreach (ITClassWrite lClassWrite in _ListClass)
                    if (!(lClassWrite is ITClassWrites))
                    {
                        Champs += lClassWrite.SqlChamp();
                        Join += lClassWrite.SqlJoin(GetAliasTable(), _ListChamps[0].Name.ToLower(), ref Cpt);
                    }
                Join = string.Format("{0} {1} ", From, _AddJoin) + Join;
                #endregion
                IDbConnection Connection = GetConnection();
                // The Geqo calls on Traitment's connection receive the table count, and
                // RestaureGeqo is called with it after the main query.
                SQLDirectReader.GetGeqo(Traitment, Connection);
                SQLDirectReader.SetGeqo(Traitment, Connection, Cpt);

                string Sql = "SELECT " + Champs.TrimEnd(new char[] { ' ', ',' }) +
                    " FROM " + Join +
                    " WHERE " + _Conditions;
                if (AddOn != "")
                    Sql += string.Format(" AND ({0})", AddOn);


                SQLDirectReader Reader = new SQLDirectReader(Connection, Sql);
                Reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(Read_DatasTraitment);

                // Emptied before reading because Read_DatasTraitment refills it through
                // Construction; afterwards each queued collection gets this Traitment, a cancel
                // check and its own query.
                _TListSDs.Clear();
                Reader.Execute(Traitment);
                SQLDirectReader.RestaureGeqo(Traitment, Connection, Cpt);

                for (int i = 0; i < _TListSDs.Count; i++)
                {
                    (_TListSDs[i]).Traitment = Traitment;
                    Traitment.CancelCheck();
                    _TListSDs[i].ExecuteReader();
                }
            }

        }

        /// <summary>
        /// Traitment must be set before any read, or this throws NullReferenceException.
        /// </summary>
        public IDbConnection GetConnection()
        {
            return Traitment.SQLConnection;
        }

        protected internal List<ITClassWrites> _TListSDs = new List<ITClassWrites>();
        /// <summary>
        /// Builds the column map from the executed query text and calls Construction for every row,
        /// checking for cancellation before each.
        /// </summary>
        protected void Read_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            Reader.CancelCheck();
            TemplateObjet.HashTableClone ListeChampRequete = GetListeChampRequete(SqlDataResult.Query.Query);
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                Construction(SqlDataResult.DataReader, ListeChampRequete, _TListSDs);
            }
        }
        #endregion
        #region Read
        /// <summary>
        /// Uses the same lock as ExecuteReader; C# locks are re-entrant, so the nested lock does
        /// not block.
        /// </summary>
        public virtual void Read(string Conditions)
        {
            lock (this)
            {
                _Conditions = Conditions;
                ExecuteReader();
            }
        }
        #endregion
        #region GetAliasTable
        /// <summary>
        /// Every column and ON clause is qualified with this name.
        /// </summary>
        public virtual string GetAliasTable()
        {
            if (_AliasTable.Length != 0)
                return _AliasTable;
            else
                return GetNameTable();

        }
        #region AliasTable
        public virtual string AliasTable
        {
            get { return _AliasTable; }

            set { _AliasTable = value.ToLower(); }
        }
        #endregion
        #endregion
        #region AutoCalCul
        /// <summary>
        /// Empty unless a derived class sets it; passed to each insert and cleared of links by
        /// AutoClean.
        /// </summary>
        protected internal AutoCalCul[] _AutoCalCul = new AutoCalCul[] { };
        #endregion
        #endregion 
        #region ForceNew
        /// <summary>
        /// Clears the modified flag here and in each nested object of _ListClass; an object with a
        /// non-empty id then yields no instruction until something changes.
        /// </summary>
        public void ForceNew()
        {
            _Modifier = false;
            foreach (ITClassWrite lCW in _ListClass)
                lCW.ForceNew();
        }
        #endregion
        #region ReadOk
        /// <summary>
        /// True only for an id that is neither null, empty nor the %nil% marker a null read leaves.
        /// </summary>
        public bool ReadOk()
        {
            return No_Interne != null && No_Interne != "" && No_Interne != "%nil%";
        }
        #endregion

        #region InstructionsRenderedEventArgs
        public class InstructionsRenderedEventArgs
        {
            public readonly Instructions RenderedInstructions;
            internal InstructionsRenderedEventArgs(Instructions RenderedInstructions)
            {
                this.RenderedInstructions = RenderedInstructions;
            }
        }
        #endregion
        #region InstructionsRenderedEventHandler
        public delegate void InstructionsRenderedEventHandler(TClassWrite Source, InstructionsRenderedEventArgs Args);
        #endregion
        #region PTClassWrite
        public delegate void PTClassWrite(TClassWrite ClassWrite);
        #endregion
        #region AutoObject

        #region Clone

        /// <summary>
        /// _ListClass is rebuilt from the copy's own fields so it points at the copy's nested
        /// objects.
        /// </summary>
        public virtual object Clone()
        {
            TClassWrite classWrite = (TClassWrite)TemplateObjet.AutoObject.StaticClone(this);
            classWrite._ListClass = classWrite.GetITClassWrite();
            return classWrite;
        }
        #endregion
        #region CloneLecture

        /// <summary>
        /// MemberwiseClone is shallow, so Traitment, _ListChamps and _TListSDs are shared with the
        /// original; each nested ITClassWrite field is then replaced by its own CloneLecture, and
        /// _ListClass rebuilt from those, skipping NonReaded ones.
        /// </summary>
        public virtual object CloneLecture()
        {
            TClassWrite classWrite = (TClassWrite)MemberwiseClone();
            classWrite._ListClass = new List<ITClassWrite>();
            foreach (FieldInfo lFieldInfo in _ListeFieldInfos)
                if (lFieldInfo.GetValue(this) is ITClassWrite)
                {


                    lFieldInfo.SetValue(classWrite, (lFieldInfo.GetValue(this) as ITClassWrite).CloneLecture());
                    if (lFieldInfo.GetCustomAttributes(typeof(NonReaded), false).Length == 0)
                        classWrite._ListClass.Add(lFieldInfo.GetValue(classWrite) as ITClassWrite);
                }
            return classWrite;
        }
        #endregion
        #region Clone(Analyse)

        /// <summary>
        /// Analyse maps objects already cloned to their copy, so an object reached twice returns
        /// that copy.
        /// </summary>
        public object Clone(Hashtable Analyse)
        {
            if (Analyse.ContainsKey(this))
                return Analyse[this];
            TClassWrite classWrite = (TClassWrite)TemplateObjet.AutoObject.StaticClone(Analyse, this);
            classWrite._ListClass = classWrite.GetITClassWrite();
            return classWrite;
        }
        #endregion
        #region Comparaison
        #region CompareTo(Analyse)

        public int CompareTo(Hashtable Analyse, object obj)
        {
            return CompareTo(obj);

        }
        #endregion
        #region CompareTo(obj)

        /// <summary>
        /// Returns -1, placing this object first, for anything not a TClassWrite; otherwise ids
        /// compare as strings, so "10" sorts before "9".
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is TClassWrite))
                return -1;
            TClassWrite val = obj as TClassWrite;
            return No_Interne.CompareTo(val.No_Interne);
        }
        #endregion
        #endregion
        #endregion
    }
}
