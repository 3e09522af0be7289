/*
 * Holds write-side entity classes that record field edits and turn them into batches of database
 * instructions: inserts, updates, link rows and "insert if missing" lookups. The entities cover a
 * modele, its critmods, category and level lookups, size grids and movement headers. Most string
 * setters lowercase the value and set _Modifier only on a real change. InstructionWrite reads that
 * state later through IsCreateInstruction and the child lookups' _Modifier flags. SModele drives
 * the main path: its static Create methods read a modele through a SQLDirectReader and then fill
 * each critmod's first and last sale dates with a second grouped query. Its InstructionWrite emits
 * category lookups linked to the modele instruction, then theme link rows and critmod writes
 * nested under it. NonReaded and NonWrited are empty marker attributes placed on child-object
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

using TemplateObjet;
using RepCommon;
using RepGestionSQL;
using RepGestionBase.Replication;

namespace GestionBase.ClassWrite {
    /// <summary>
    /// Movement header entity. Its string keys are stored lowercase, optional references start at
    /// "%nil%", and three price columns can be read but are kept out of the written fields.
    /// </summary>
    [Obsolete]
    public class AEntMvt : TClassWrite {
        internal string _I_No_EntMvt;
        internal string _C_No_Collection;
        internal string _C_No_Magasin;
        internal string _C_No_Entcde;
        internal string _C_No_Double_Monnaie;
        internal string _C_No_Entech;
        internal string _C_No_Fournisseur;
        internal string _C_Entmulti;
        internal string _C_Code_Ent;
        internal string _C_Libelle;
        internal DateTime _C_Date_Ent;
        internal int _C_Flag_Type;
        internal Decimal _C_Frais;
        internal bool _C_Multi;
        internal Decimal _C_Parite;
        internal Decimal _C_Coef_Pa;
        internal int _C_MAJ;
        internal string _C_Tag;

        /// <summary>
        /// The value is lowercased before the comparison, so assigning "ABC" over a stored "abc"
        /// counts as no change and leaves _Modifier untouched. A null value throws, because ToLower
        /// is called on it.
        /// </summary>
        public string TagMvt {
            get { return _C_Tag; }
            set {
                if (_C_Tag == value.ToLower())
                    return;
                _C_Tag = value.ToLower();
                _Modifier = true;
            }
        }

        internal Decimal _C_Pa;
        internal Decimal _C_Pv;
        internal Decimal _C_Pvht;

        public Decimal PVHT { get { return _C_Pvht; } }

        public Decimal PV { get { return _C_Pv; } }

        public Decimal PA { get { return _C_Pa; } }

        public string No_Collection {
            get {
                return _C_No_Collection;
            }
            set {
                if (_C_No_Collection == value.ToLower())
                    return;
                _C_No_Collection = value.ToLower();
                _Modifier = true;
            }
        }

        public string No_Magasin {
            get {
                return _C_No_Magasin;
            }
            set {
                if (_C_No_Magasin == value.ToLower())
                    return;
                _C_No_Magasin = value.ToLower();
                _Modifier = true;
            }
        }

        public string No_Entcde {
            get {
                return _C_No_Entcde;
            }
            set {
                if (_C_No_Entcde == value.ToLower())
                    return;
                _C_No_Entcde = value.ToLower();
                _Modifier = true;
            }
        }

        public string No_Double_Monnaie {
            get {
                return _C_No_Double_Monnaie;
            }
            set {
                if (_C_No_Double_Monnaie == value.ToLower())
                    return;
                _C_No_Double_Monnaie = value.ToLower();
                _Modifier = true;
            }
        }

        public string No_Entech {
            get {
                return _C_No_Entech;
            }
            set {
                if (_C_No_Entech == value.ToLower())
                    return;
                _C_No_Entech = value.ToLower();
                _Modifier = true;
            }
        }

        public string No_Fournisseur {
            get {
                return _C_No_Fournisseur;
            }
            set {
                if (_C_No_Fournisseur == value.ToLower())
                    return;
                _C_No_Fournisseur = value.ToLower();
                _Modifier = true;
            }
        }

        /// <summary>
        /// Unlike the other string setters here, this one stores and compares the value as given,
        /// without lowercasing. The constructor registers an AutoMulti calculation on the same
        /// "entmulti" column.
        /// </summary>
        public string Entmulti {
            get {
                return _C_Entmulti;
            }
            set {
                if (_C_Entmulti == value)
                    return;
                _C_Entmulti = value;
                _Modifier = true;
            }
        }

        public string Code_Ent {
            get {
                return _C_Code_Ent;
            }
            set {
                if (_C_Code_Ent == value.ToLower())
                    return;
                _C_Code_Ent = value.ToLower();
                _Modifier = true;
            }
        }

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle == value.ToLower())
                    return;
                _C_Libelle = value.ToLower();
                _Modifier = true;
            }
        }

        public DateTime Date_Ent {
            get {
                return _C_Date_Ent;
            }
            set {
                if (_C_Date_Ent == value)
                    return;
                _C_Date_Ent = value;
                _Modifier = true;
            }
        }

        /// <summary>
        /// Stored as an int and exposed through casts to and from TypeMvt, so any int stored in the
        /// field round-trips, whether or not it names an enum member.
        /// </summary>
        public TypeMvt Flag_Type {
            get {
                return (TypeMvt)_C_Flag_Type;
            }
            set {
                if (_C_Flag_Type == (int)value)
                    return;
                _C_Flag_Type = (int)value;
                _Modifier = true;
            }
        }

        public Decimal Frais {
            get {
                return _C_Frais;
            }
            set {
                if (_C_Frais == value)
                    return;
                _C_Frais = value;
                _Modifier = true;
            }
        }

        public bool Multi {
            get {
                return _C_Multi;
            }
            set {
                if (_C_Multi == value)
                    return;
                _C_Multi = value;
                _Modifier = true;
            }
        }

        public Decimal Parite {
            get {
                return _C_Parite;
            }
            set {
                if (_C_Parite == value)
                    return;
                _C_Parite = value;
                _Modifier = true;
            }
        }

        public Decimal Coef_Pa {
            get {
                return _C_Coef_Pa;
            }
            set {
                if (_C_Coef_Pa == value)
                    return;
                _C_Coef_Pa = value;
                _Modifier = true;
            }
        }

        public int MAJ {
            get {
                return _C_MAJ;
            }
            set {
                if (_C_MAJ == value)
                    return;
                _C_MAJ = value;
                _Modifier = true;
            }
        }

        /// <summary>
        /// The entc, double-monnaie and entech references default to "%nil%", the same marker
        /// SCritMod.Construction puts in place of an empty sequence photo. The movement type starts
        /// as TypeMvt.EnCde.
        /// </summary>
        public AEntMvt() {
            _I_No_EntMvt = "";
            _C_No_Entcde = "%nil%";
            _C_No_Double_Monnaie = "%nil%";
            _C_No_Entech = "%nil%";
            _C_Flag_Type = (int)TypeMvt.EnCde;
            _C_Tag = "";
            Jointure = "RIGHT";
            // Two auto-calculations are registered: an AutoCode on "code_ent" that also names
            // "no_collection", and an AutoMulti on "entmulti".
            _AutoCalCul = new AutoCalCul[2] {
        new AutoCode("code_ent", "no_collection", "", ""),
        new AutoMulti("entmulti")
      };
        }

        /// <summary>
        /// Lets the base class collect the fields first, then drops pa, pv and pvht. This keeps the
        /// getter-only PA, PV and PVHT values out of every write.
        /// </summary>
        public override void AutoFields(Fields fields) {
            base.AutoFields(fields);
            fields.Remove(fields.ReturnObject("pa"));
            fields.Remove(fields.ReturnObject("pv"));
            fields.Remove(fields.ReturnObject("pvht"));
        }
    }

    /// <summary>
    /// Pairs a column name with the reflected FieldInfo that holds its value, plus an Upper flag.
    /// The FieldInfo carries NonClone, while Name and Upper are plain values.
    /// </summary>
    public class ChampTCW {
        [NonClone]
        public FieldInfo FieldInfo;
        public string Name = "";
        public bool Upper;

        public ChampTCW() { }

        public ChampTCW(string Name, FieldInfo FieldInfo) {
            this.Name = Name;
            this.FieldInfo = FieldInfo;
        }

        public ChampTCW(string Name, FieldInfo FieldInfo, bool Upper) {
            this.Name = Name;
            this.FieldInfo = FieldInfo;
            this.Upper = Upper;
        }
    }

    /// <summary>
    /// Empty marker attribute. In this file it is placed on SCritMod's _Gencods and _Articles.
    /// </summary>
    public class NonReaded : Attribute {
        public NonReaded() { }
    }

    /// <summary>
    /// Empty marker attribute. In this file it is placed on the child lookup, collection and list
    /// fields of SModele, SCritMod and TGrille_Taille.
    /// </summary>
    public class NonWrited : Attribute {
        public NonWrited() { }
    }

    /// <summary>
    /// Barcode code entity. Its only auto-calculation is an AutoCodeBarres built from the pattern
    /// string and two code types. The type starts as TTDC_Non_Defini.
    /// </summary>
    [Obsolete]
    public class CCode : StuctureTable.ACode {
        /// <summary>
        /// Returns the first auto-calculation cast with "as". If that slot were replaced by another
        /// AutoCalCul type, this would give null rather than throw.
        /// </summary>
        public AutoCodeBarres AutoEan13 {
            get {
                return _AutoCalCul[0] as AutoCodeBarres;
            }
        }

        public CCode() {
            _AutoCalCul = new AutoCalCul[1] { new AutoCodeBarres("00<id>______<key>", new TTypeDeCode[2] { TTypeDeCode.TTDC_Non_Defini, TTypeDeCode.TTDC_Defini }) };
            _C_Type = (int)TTypeDeCode.TTDC_Non_Defini;
        }
    }

    [Obsolete]
    public class TCritCodes : TClassWrites<TCritCode> {
        public TCritCodes() { }
    }

    /// <summary>
    /// Links a code to a size label and a critmod. Unlike most setters in this file, these setters
    /// compare and store values without lowercasing.
    /// </summary>
    [Obsolete]
    public class TCritCode : TClassWrite {
        internal string _I_No_Code;
        internal CCode _CCode;
        internal string _C_No_LibTaille;
        internal string _C_No_CritMod;

        public CCode CCode {
            get {
                return _CCode;
            }
        }

        internal string No_Code {
            get {
                return _I_No_Code;
            }
            set {
                if (_I_No_Code == value)
                    return;
                _I_No_Code = value;
                _Modifier = true;
            }
        }

        internal string No_LibTaille {
            get {
                return _C_No_LibTaille;
            }
            set {
                if (_C_No_LibTaille == value)
                    return;
                _C_No_LibTaille = value;
                _Modifier = true;
            }
        }

        internal string No_CritMod {
            get {
                return _C_No_CritMod;
            }
            set {
                if (_C_No_CritMod == value)
                    return;
                _C_No_CritMod = value;
                _Modifier = true;
            }
        }

        /// <summary>
        /// The CCode child is created before GetITClassWrite runs, so the child already exists when
        /// _ListClass is filled.
        /// </summary>
        public TCritCode() {
            _I_No_Code = "";
            _CCode = new CCode();
            _ListClass = GetITClassWrite();
        }
    }

    /// <summary>
    /// Modele entity that owns its four category lookups, sous famille, critmods and theme links.
    /// All of these children are marked NonWrited, so InstructionWrite writes them explicitly.
    /// </summary>
    [Obsolete]
    public sealed class SModele : StuctureTable.AModele {
        [NonWrited]
        private SCritMods _CritMods;
        [NonWrited]
        private TThemeModeles _ThemeModeles;
        [NonWrited]
        internal LCategorie1 _Categorie1;
        [NonWrited]
        internal LCategorie2 _Categorie2;
        [NonWrited]
        internal LCategorie3 _Categorie3;
        [NonWrited]
        internal LCategorie4 _Categorie4;
        [NonWrited]
        internal TSous_Famille _Sous_Famille;
        internal Decimal _C_Ecotaxeht;
        /// <summary>
        /// Filled only when InstructionWrite builds an insert for a modele with no number yet. It
        /// is the field object added in place of the missing No_Modele.
        /// </summary>
        public MagicField MagicFieldModele;

        public Decimal Ecotaxe {
            get {
                return _C_Ecotaxeht;
            }
            set {
                if (_C_Ecotaxeht == value)
                    return;
                _C_Ecotaxeht = value;
                _Modifier = true;
            }
        }

        /// <summary>
        /// Besides storing the lowercased key, the setter copies it into
        /// _Categorie1._I_No_Categorie1, so the lookup object and the modele column stay in step.
        /// It relies on _Categorie1 having been created by the constructor.
        /// </summary>
        public override string No_Categorie1 {
            get {
                return _C_No_Categorie1;
            }
            set {
                if (_C_No_Categorie1 == value.ToLower())
                    return;
                _C_No_Categorie1 = value.ToLower();
                _Categorie1._I_No_Categorie1 = _C_No_Categorie1;
                _Modifier = true;
            }
        }

        public override string No_Categorie2 {
            get {
                return _C_No_Categorie2;
            }
            set {
                if (_C_No_Categorie2 == value.ToLower())
                    return;
                _C_No_Categorie2 = value.ToLower();
                _Categorie2._I_No_Categorie2 = _C_No_Categorie2;
                _Modifier = true;
            }
        }

        public override string No_Categorie3 {
            get {
                return _C_No_Categorie3;
            }
            set {
                if (_C_No_Categorie3 == value.ToLower())
                    return;
                _C_No_Categorie3 = value.ToLower();
                _Categorie3._I_No_Categorie3 = _C_No_Categorie3;
                _Modifier = true;
            }
        }

        public override string No_Categorie4 {
            get {
                return _C_No_Categorie4;
            }
            set {
                if (_C_No_Categorie4 == value.ToLower())
                    return;
                _C_No_Categorie4 = value.ToLower();
                _Categorie4._I_No_Categorie4 = _C_No_Categorie4;
                _Modifier = true;
            }
        }

        public TSous_Famille Sous_Famille {
            get {
                return _Sous_Famille;
            }
        }

        public LCategorie1 Categorie1 {
            get {
                return _Categorie1;
            }
        }

        public LCategorie2 Categorie2 {
            get {
                return _Categorie2;
            }
        }

        public LCategorie3 Categorie3 {
            get {
                return _Categorie3;
            }
        }

        public LCategorie4 Categorie4 {
            get {
                return _Categorie4;
            }
        }

        public SCritMods CritMods {
            get {
                return _CritMods;
            }
        }

        public TThemeModeles ThemeModeles {
            get {
                return _ThemeModeles;
            }
        }

        public string No_Modele {
            get {
                return _I_No_Modele;
            }
        }

	    /// <summary>
	    /// The children are created before GetITClassWrite is called, so they already exist when
	    /// _ListClass is filled. The No_Categorie setters would throw on a null lookup.
	    /// </summary>
	    public SModele() {
	        _Sous_Famille = new TSous_Famille();
	        _Categorie1 = new LCategorie1();
	        _Categorie2 = new LCategorie2();
	        _Categorie3 = new LCategorie3();
	        _Categorie4 = new LCategorie4();
	        _CritMods = new SCritMods();
	        _ThemeModeles = new TThemeModeles();
	        _ListClass = GetITClassWrite();
	    }

        /// <summary>
        /// Null becomes an empty string, and each single quote is doubled before quoting. For
        /// example, ab'c becomes 'ab''c'. After Read, _LectureDate adds sale dates to each loaded
        /// critmod.
        /// </summary>
        public static SModele CreateModele(string No_Modele, SQLDirectReader Source) {
            SModele modele = new SModele { Traitment = Source };
            modele.Read("modele.no_modele" + " = " + "'" + (No_Modele ?? "").Replace("'", "''") + "'");
            modele._LectureDate(Source);
            return modele;
        }

        /// <summary>
        /// Selects the modele through a subquery on critmod, so the result is the modele that owns
        /// the given critmod. The quoting is the same as in CreateModele.
        /// </summary>
        public static SModele CreateModeleOnCritmod(string No_Critmod, SQLDirectReader Source) {
            SModele modele = new SModele { Traitment = Source };
            modele.Read("modele.no_modele" + " IN (" + "SELECT cm.no_modele FROM critmod AS cm WHERE cm.no_critmod = '" + (No_Critmod ?? "").Replace("'", "''") + "'" + ")");
            modele._LectureDate(Source);
            return modele;
        }

        /// <summary>
        /// Walks modele to critmod to critcode to code and keeps the modele whose code column
        /// equals the quoted barcode.
        /// </summary>
        public static SModele CreateModeleOnCodeBarre(string CodeBarre, SQLDirectReader Source) {
            SModele modele = new SModele { Traitment = Source };
            modele.Read("modele.no_modele" + " IN (" + "SELECT m.no_modele FROM modele AS m LEFT JOIN critmod AS cm ON (cm.no_modele = m.no_modele) LEFT JOIN critcode AS cc ON (cm.no_critmod = cc.no_critmod) LEFT JOIN code AS cod ON (cod.no_code = cc.no_code) WHERE cod.code = " + "'" + (CodeBarre ?? "").Replace("'", "''") + "'" + ")");
            modele._LectureDate(Source);
            return modele;
        }

        /// <summary>
        /// AutoClean runs first. A changed category alone also forces a full modele write. In that
        /// branch, the theme and critmod instructions are nested inside the modele instruction's
        /// own Instructions. When nothing changed, they go straight into the returned list.
        /// </summary>
        public override Instructions InstructionWrite() {
            AutoClean();
            Instructions list = new Instructions();
            if (IsCreateInstruction() || this._Categorie1._Modifier || this._Categorie2._Modifier || this._Categorie3._Modifier || this._Categorie4._Modifier) {
                Fields fields = new Fields();
                // The code is lowercased here because the field is assigned directly, not through
                // a setter that would do it.
                _C_Code_Modele = _C_Code_Modele.ToLower();
                AutoFields(fields);
                Instruction instModele = null;
                // An empty number means the row does not exist yet. The insert then carries the
                // MagicField placeholder, while an existing number becomes both a field and the
                // update key.
                if (_I_No_Modele.Length == 0) {
                    MagicFieldModele = new MagicField("No_Modele", _I_No_Modele);
                    fields.Add(MagicFieldModele);

                    instModele = new InstructionInsert("Modele", fields);
                }
                else {
                    fields.Add(new Field("No_Modele", _I_No_Modele));
                    instModele = new InstructionUpdate("Modele", fields, _I_No_Modele);
                }
                _Instruction = instModele;
                // Each lookup returns an empty list when it already has an internal number. Only a
                // non-empty list gets its first instruction linked to the modele instruction's id.
                Instructions lb1 = this._Categorie1.InstructionWrite();
                Instructions lb2 = this._Categorie2.InstructionWrite();
                Instructions lb3 = this._Categorie3.InstructionWrite();
                Instructions lb4 = this._Categorie4.InstructionWrite();
                if (lb1.Count > 0)
                    lb1[0].Liens.Add(instModele.IdInsttruction);
                if (lb2.Count > 0)
                    lb2[0].Liens.Add(instModele.IdInsttruction);
                if (lb3.Count > 0)
                    lb3[0].Liens.Add(instModele.IdInsttruction);
                if (lb4.Count > 0)
                    lb4[0].Liens.Add(instModele.IdInsttruction);
                // The lookups are added ahead of the modele instruction, so the list keeps each
                // category's "insert if missing" step before the modele row that refers to it.
                list.Add(lb1);
                list.Add(lb2);
                list.Add(lb3);
                list.Add(lb4);
                list.Add(instModele);
                ListTheme(instModele.Instructions);
                ListCrit(instModele.Instructions);
            }
            else {
                ListTheme(list);
                ListCrit(list);
            }
            return list;
        }

        /// <summary>
        /// A critmod gets its own insert or update only if it or one of its level lookups changed,
        /// and it also has a number or a quarantine other than Aucune. For example, a new critmod
        /// with an empty number and quarantine Aucune takes the fallback at the end: only its
        /// articles and gencods are written.
        /// </summary>
        private void ListCrit(Instructions List) {
            foreach (SCritMod sCritMod in CritMods) {
                if (sCritMod.IsCreateInstruction() || sCritMod._Niveau1._Modifier || sCritMod._Niveau2._Modifier || sCritMod._Niveau3._Modifier || sCritMod._Niveau4._Modifier) {
                    if (sCritMod._I_No_CritMod.Length != 0 || sCritMod._C_Quarantaine != TypeQuarantaine.Aucune) {
                        Instruction instruction = null;
                        Fields fields = new Fields();
                        sCritMod.AutoFields(fields);
                        fields.Add(new Field("No_Modele", _I_No_Modele));
                        // An empty critmod number gives an insert. Otherwise the number is both a
                        // field and the update key. No_Modele is always added, tying the row to
                        // this modele.
                        if (sCritMod._I_No_CritMod.Length == 0)
                            instruction = new InstructionInsert("Critmod", fields);
                        else {
                            fields.Add(new Field("No_Critmod", sCritMod._I_No_CritMod));
                            instruction = new InstructionUpdate("Critmod", fields, sCritMod._I_No_CritMod);
                        }
                        sCritMod._Instruction = instruction;
                        // Same linking as for the modele categories: the first instruction of each
                        // non-empty level lookup list points at the critmod instruction's id.
                        Instructions lb1 = sCritMod._Niveau1.InstructionWrite();
                        Instructions lb2 = sCritMod._Niveau2.InstructionWrite();
                        Instructions lb3 = sCritMod._Niveau3.InstructionWrite();
                        Instructions lb4 = sCritMod._Niveau4.InstructionWrite();
                        if (lb1.Count > 0) {
                            lb1[0].Liens.Add(instruction.IdInsttruction);
                        }
                        if (lb2.Count > 0) {
                            lb2[0].Liens.Add(instruction.IdInsttruction);
                        }
                        if (lb3.Count > 0) {
                            lb3[0].Liens.Add(instruction.IdInsttruction);
                        }
                        if (lb4.Count > 0) {
                            lb4[0].Liens.Add(instruction.IdInsttruction);
                        }
                        List.Add(lb1);
                        List.Add(lb2);
                        List.Add(lb3);
                        List.Add(lb4);
                        List.Add(instruction);
                        // The articles are nested under the critmod instruction, while the gencods
                        // are added to the outer list.
                        instruction.Instructions.Add(sCritMod.Articles.InstructionWrite());
                        if (sCritMod._Gencods != null && sCritMod._Gencods.Count > 0) {
                            List.Add(sCritMod._Gencods.InstructionWrite());

                            // The link runs the other way here: the critmod instruction lists the
                            // first nested instruction of each gencod whose Instruction is set.
                            foreach (TGencod gencod in sCritMod._Gencods) {
                                if (gencod.Instruction != null) {
                                    instruction.Liens.Add(gencod.Instruction.Instructions[0].IdInsttruction);
                                }
                            }
                        }
                        // Skips the fallback below, which would otherwise write the articles and
                        // gencods a second time.
                        continue;
                    }
                }
                List.Add(sCritMod.Articles.InstructionWrite());
                if (sCritMod._Gencods != null && sCritMod._Gencods.Count > 0) {
                    List.Add(sCritMod._Gencods.InstructionWrite());
                }
            }
        }

        /// <summary>
        /// Nothing happens unless the theme collection needs writing. For an existing modele, every
        /// ThemeModele link row is deleted first, then one link row is inserted per current theme.
        /// The set is therefore replaced, not merged.
        /// </summary>
        private void ListTheme(Instructions List) {
            if (!_ThemeModeles.IsCreateInstruction())
                return;
            if (_I_No_Modele.Length != 0)
                List.Add(new InstDeleteLien("ThemeModele", _I_No_Modele, "No_Modele"));
            Fields fields = new Fields {
        new Field("No_Modele", _I_No_Modele)
      };
            foreach (TThemeModele themeModele in ThemeModeles) {
                fields = new Fields { new Field("No_Modele", _I_No_Modele) };
                fields.Add(new Field("No_Theme", themeModele._I_No_Theme));
                List.Add(new InstInsLien("ThemeModele", fields));
            }
        }

        /// <summary>
        /// Assigns the internal number directly, without setting _Modifier.
        /// </summary>
        public void SetNo_Modele(string No_Modele) {
            _I_No_Modele = No_Modele;
        }

        /// <summary>
        /// Each critmod is keyed by its number. Dictionary.Add throws if two loaded critmods share
        /// a number. Each critmod also gets a new Magic value.
        /// </summary>
        private void _LectureDate(SQLDirectReader Source) {
            List<string> noCritmods = new List<string>();
            Dictionary<string, SCritMod> htcritmod = new Dictionary<string, SCritMod>();
            foreach (SCritMod critMod in CritMods) {
                noCritmods.Add(critMod.No_Critmod);
                htcritmod.Add(critMod.No_Critmod, critMod);
                critMod.Magic = MagicNumber.CreateMagic();
            }

            // Null first-sale dates are replaced by DateTime.MaxValue and null last-sale dates by
            // DateTime.MinValue before MIN and MAX. This gives one row per critmod that has
            // articles.
            SQLDirectReader readdate = new SQLDirectReader(Source.SQLConnection, string.Format("SELECT MIN(COALESCE(a.premiere_date_vte, '{0}')), MAX(COALESCE(a.derniere_date_vte, '{1}')), a.no_critmod FROM article AS a WHERE a.no_critmod IN({2}) GROUP BY a.no_critmod", StringSQL.FormatSQLDate(DateTime.MaxValue), StringSQL.FormatSQLDate(DateTime.MinValue), StringSQL.GenerationIN(noCritmods)));

            // The handler must be registered before Execute. The dictionary travels as the first
            // element of the context array, and the handler reads it back from ContextDatas.
            readdate.DatasTraitment += readdate_DatasTraitment;

            readdate.Execute(Source, new object[] { htcritmod });
        }

        /// <summary>
        /// Rows whose critmod is not in the dictionary are skipped. A result equal to the MaxValue
        /// or MinValue date means no article had a date, so that field keeps its current value. For
        /// example, a critmod whose articles all lack premiere_date_vte keeps _PerDateVte at the
        /// MinValue set by its constructor.
        /// </summary>
        private static void readdate_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
            Dictionary<string, SCritMod> critmods = (Dictionary<string, SCritMod>)((object[])Reader.ContextDatas)[0];

            while (SqlDataResult.DataReader.Read()) {
                string noCritmod = SqlDataResult.DataReader.GetString(2);

                if (critmods.ContainsKey(noCritmod)) {
                    DateTime perDateVte = SqlDataResult.DataReader.GetDateTime(0);
                    DateTime derDateVte = SqlDataResult.DataReader.GetDateTime(1);

                    if (perDateVte != DateTime.MaxValue.Date)
                    {
                        critmods[noCritmod]._PerDateVte = perDateVte;
                    }

                    if (derDateVte != DateTime.MinValue.Date)
                    {
                        critmods[noCritmod]._DerDateVte = derDateVte;
                    }
                }
            }
        }
    }

    [Obsolete]
    public class SCritMods : TClassWrites<SCritMod> {
        public SCritMods() { }
    }

    /// <summary>
    /// Critmod entity with four level lookups, collection, saison, articles and optional gencods.
    /// Both sale dates start at DateTime.MinValue until a modele read fills them.
    /// </summary>
    [Obsolete]
    public class SCritMod : StuctureTable.ACritmod {
        /// <summary>
        /// Not created by the constructor, so it stays null unless assigned through Gencods.
        /// ListCrit checks for null before using it.
        /// </summary>
        [NonReaded]
        [NonWrited]
        internal TGencods _Gencods;
        [NonWrited]
        internal LNiveau1 _Niveau1;
        [NonWrited]
        internal LNiveau2 _Niveau2;
        [NonWrited]
        internal LNiveau3 _Niveau3;
        [NonWrited]
        internal LNiveau4 _Niveau4;
        [NonWrited]
        internal LCollection _Collection;
        [NonWrited]
        internal LSaison _Saison;
        [NonReaded]
        internal RArticles _Articles;
        internal DateTime _PerDateVte;
        internal DateTime _DerDateVte;

        public DateTime DerDateVte {
            get {
                return _DerDateVte;
            }
        }

        public DateTime PerDateVte {
            get {
                return _PerDateVte;
            }
        }

        public RArticles Articles {
            get {
                return _Articles;
            }
        }

        public TGencods Gencods {
            get {
                return _Gencods;
            }
            set {
                _Gencods = value;
            }
        }

        public LSaison Saison {
            get {
                return _Saison;
            }
        }

        public LCollection Collection {
            get {
                return _Collection;
            }
        }

        public LNiveau1 Niveau1 {
            get {
                return _Niveau1;
            }
        }

        public LNiveau2 Niveau2 {
            get {
                return _Niveau2;
            }
        }

        public LNiveau3 Niveau3 {
            get {
                return _Niveau3;
            }
        }

        public LNiveau4 Niveau4 {
            get {
                return _Niveau4;
            }
        }

        /// <summary>
        /// Same pattern as the modele categories: the lowercased key is also copied into _Niveau1,
        /// and _Modifier is set only on a change.
        /// </summary>
        public override string No_Niveau1 {
            get {
                return _C_No_Niveau1;
            }
            set {
                if (_C_No_Niveau1 == value.ToLower())
                    return;
                _C_No_Niveau1 = value.ToLower();
                _Niveau1._I_No_Niveau1 = _C_No_Niveau1;
                _Modifier = true;
            }
        }

        public override string No_Niveau2 {
            get {
                return _C_No_Niveau2;
            }
            set {
                if (_C_No_Niveau2 == value.ToLower())
                    return;
                _C_No_Niveau2 = value.ToLower();
                _Niveau2._I_No_Niveau2 = _C_No_Niveau2;
                _Modifier = true;
            }
        }

        public override string No_Niveau3 {
            get {
                return _C_No_Niveau3;
            }
            set {
                if (_C_No_Niveau3 == value.ToLower())
                    return;
                _C_No_Niveau3 = value.ToLower();
                _Niveau3._I_No_Niveau3 = _C_No_Niveau3;
                _Modifier = true;
            }
        }

        public override string No_Niveau4 {
            get {
                return _C_No_Niveau4;
            }
            set {
                if (_C_No_Niveau4 == value.ToLower())
                    return;
                _C_No_Niveau4 = value.ToLower();
                _Niveau4._I_No_Niveau4 = _C_No_Niveau4;
                _Modifier = true;
            }
        }

        public SCritMod() {
            Jointure = "RIGHT";
            _PerDateVte = DateTime.MinValue;
            _DerDateVte = DateTime.MinValue;
            _Articles = new RArticles();
            _Niveau1 = new LNiveau1();
            _Niveau2 = new LNiveau2();
            _Niveau3 = new LNiveau3();
            _Niveau4 = new LNiveau4();
            _Collection = new LCollection();
            _Saison = new LSaison();
            _ListClass = GetITClassWrite();
        }

        /// <summary>
        /// After the base class fills the fields from the row, a null or empty sequence photo is
        /// replaced by "%nil%".
        /// </summary>
        public override void Construction(IDataReader Reader, HashTableClone ListeChampRequete, List<ITClassWrites> ListSDs) {
            base.Construction(Reader, ListeChampRequete, ListSDs);
            if (_C_No_SequencePhoto == null || _C_No_SequencePhoto == "")
                _C_No_SequencePhoto = "%nil%";
        }

        /// <summary>
        /// Initialiser le No_critmod
        /// </summary>
        public void SetNo_Critmod(string No_Critmod) {
            // Assigns the internal number directly, without setting _Modifier.
            _I_No_CritMod = No_Critmod;
        }
    }

    /// <summary>
    /// Size grid entity. Its label list is written after it, with all Ordre values cleared before
    /// any label is written. The CompatibiliteTaille labels are written on every call.
    /// </summary>
    [Obsolete]
    public class TGrille_Taille : TClassWrite {
        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle == value.ToLower())
                    return;
                _C_Libelle = value.ToLower();
                _Modifier = true;
            }
        }

        public string No_Grille_Taille {
            get {
                return _I_No_Grille_Taille;
            }
        }

        public TLibTailles LibTailles {
            get {
                return _LibTailles;
            }
        }

        [NonWrited]
        public List<TLibTaille> CompatibiliteTaille;
        internal string _I_No_Grille_Taille;
        internal string _C_Libelle;
        [NonWrited]
        private TLibTailles _LibTailles;

        public TGrille_Taille() {
            _I_No_Grille_Taille = "";
            _C_Libelle = "";
            _LibTailles = new TLibTailles();
            CompatibiliteTaille = new List<TLibTaille>();
            _ListClass = GetITClassWrite();
        }

        /// <summary>
        /// Null becomes an empty string and single quotes are doubled before the grid number is
        /// quoted into the filter.
        /// </summary>
        public static TGrille_Taille CreateGrille_Taille(string No_Grille_Taille, SQLDirectReader Source) {
            TGrille_Taille gr = new TGrille_Taille { Traitment = Source };
            gr.Read("grille_taille.no_grille_taille = '" + (No_Grille_Taille ?? "").Replace("'", "''") + "'");
            return gr;
        }

        /// <summary>
        /// When the grid changed, its label writes are nested inside the grid instruction.
        /// Otherwise they are added at top level. The CompatibiliteTaille entries are written on
        /// every call, whichever branch ran.
        /// </summary>
        public override Instructions InstructionWrite() {
            AutoClean();
            Instructions list = new Instructions();
            if (IsCreateInstruction()) {
                Fields fields = new Fields();
                AutoFields(fields);
                Instruction instruction = null;
                if (No_Interne.Length == 0)
                    instruction = new InstructionInsert(GetNameTable(), fields);
                else {
                    // The first entry of _ListChamps supplies the key column name for the update.
                    fields.Add(new Field(_ListChamps[0].Name, No_Interne));
                    instruction = new InstructionUpdate(GetNameTable(), fields, No_Interne);
                }
                list.Add(instruction);
                ListLib(instruction.Instructions);
            }
            else
                ListLib(list);
            foreach (TLibTaille libTaille in CompatibiliteTaille)
                list.Add(libTaille.InstructionWrite());
            return list;
        }

        /// <summary>
        /// Each existing, changed label first gets its Ordre set to "%nil%", then the second loop
        /// writes each changed label. Because both loops add to the same list, every Ordre reset
        /// comes ahead of every label write in it.
        /// </summary>
        private void ListLib(Instructions List) {
            foreach (TLibTaille libTaille in _LibTailles) {
                if (libTaille._I_No_LibTaille.Length != 0 && libTaille.IsCreateInstruction())
                    List.Add(new InstUpdateNoInterne("LibTaille", new Field[1] { new Field("Ordre", "%nil%") }, libTaille._I_No_LibTaille));
            }
            foreach (TLibTaille libTaille in _LibTailles) {
                if (libTaille.IsCreateInstruction())
                    List.Add(libTaille.InstructionWrite());
            }
        }

        /// <summary>
        /// Initialiser le No_Grille_Taille
        /// </summary>
        public void SetNo_Grille_Taille(string No_Grille_Taille) {
            // Assigns the internal number directly, without setting _Modifier.
            _I_No_Grille_Taille = No_Grille_Taille;
        }
    }

    /// <summary>
    /// Category lookup identified by its label. Changing the label clears the internal number, so
    /// the next write goes back through "insert if missing" on the new label.
    /// </summary>
    [Obsolete]
    public class LCategorie1 : TClassWrite {
        internal string _I_No_Categorie1;
        internal string _C_Libelle;

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                // Only the new value is trimmed, and both sides are lowercased. For example, "
                // Rouge " over a stored "rouge" counts as unchanged, and the number is kept.
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Categorie1 = "";
                _Modifier = true;
            }
        }

        public LCategorie1() {
            _I_No_Categorie1 = "";
            _C_Libelle = "";
        }

        /// <summary>
        /// With an internal number, the list stays empty. Without one, it holds a single "insert if
        /// not exists" keyed on Libelle. SModele links only the first element of a non-empty list.
        /// </summary>
        public override Instructions InstructionWrite() {
            AutoClean();
            Instructions list = new Instructions();
            if (No_Interne == "") {
                list.Add(new InstInsNotExist(GetNameTable(), new Field[1] { new Field("Libelle", _C_Libelle) }));
            }
            return list;
        }
    }

    /// <summary>
    /// Same behaviour as LCategorie1, for the second category.
    /// </summary>
    [Obsolete]
    public class LCategorie2 : TClassWrite {
        internal string _I_No_Categorie2;
        internal string _C_Libelle;

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Categorie2 = "";
                _Modifier = true;
            }
        }

        public LCategorie2() {
            _I_No_Categorie2 = "";
            _C_Libelle = "";
        }

        /// <summary>
        /// Same result as LCategorie1.InstructionWrite: empty when a number is known, otherwise one
        /// "insert if not exists" on Libelle.
        /// </summary>
        public override Instructions InstructionWrite() {
            AutoClean();
            Instructions list = new Instructions();
            if (No_Interne == "") {
                list.Add(new InstInsNotExist(GetNameTable(), new Field[1] { new Field("Libelle", _C_Libelle) }));
            }
            return list;
        }
    }

    /// <summary>
    /// Same label and number handling as LCategorie1, for the third category.
    /// </summary>
    [Obsolete]
    public class LCategorie3 : TClassWrite {
        internal string _I_No_Categorie3;
        internal string _C_Libelle;

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Categorie3 = "";
                _Modifier = true;
            }
        }

        public LCategorie3() {
            _I_No_Categorie3 = "";
            _C_Libelle = "";
        }

        /// <summary>
        /// Returns an empty list when a number is known, otherwise one "insert if not exists" on
        /// Libelle. Unlike the first two categories, this method does not call AutoClean first.
        /// </summary>
        public override Instructions InstructionWrite() {
            Instructions list = new Instructions();
            if (No_Interne == "") {
                list.Add(new InstInsNotExist(GetNameTable(), new Field[1] { new Field("Libelle", _C_Libelle) }));
            }
            return list;
        }
    }
}
