/*
 * Defines record writers for a bank account, barcode codes, per-currency purchase prices, article
 * rows and movement lines. Each writer keeps its column values in _C_ fields and sets the
 * inherited _Modifier flag only when a setter receives a value different from the stored one. Many
 * string setters lowercase their input before comparing and storing it, so a change of case alone
 * does not count as a modification. Every writer here that overrides InstructionWrite runs the
 * same sequence: AutoClean, an IsCreateInstruction check, AutoFields to collect columns, and then
 * one concrete instruction that is kept in _Instruction and added to the returned list. The plural
 * classes are bare typed collections built on TClassWrites for the matching item type.
 */
using System;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepCommon;

namespace GestionBase.ClassWrite
{
    [Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
    #region TCompteBanque
    public sealed class TCompteBanque : TClassWrite
    {
        /// <summary>
        /// These backing fields hold the column values. Internal code can fill them directly
        /// without touching _Modifier, whereas the public setters below lowercase what they store.
        /// </summary>
        internal String _C_No_Banque;
        internal String _C_Nom;
        internal String _C_Domiciliation;
        internal String _C_CodeBanque;
        internal String _C_CodeGuichet;
        internal String _C_NumeroCompte;
        internal String _C_CleRib;

        public String No_Banque
        {
            get
            {
                return _C_No_Banque;
            }
            set
            {
                // The incoming value is lowercased before the comparison. Assigning "ABC" when
                // "abc" is stored therefore changes nothing and leaves _Modifier as it was. A null
                // value throws NullReferenceException at ToLower.
                if (_C_No_Banque != value.ToLower())
                {
                    _C_No_Banque = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        public String Nom
        {
            get
            {
                return _C_Nom;
            }
            set
            {
                if (_C_Nom != value.ToLower())
                {
                    _C_Nom = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        public String Domiciliation
        {
            get
            {
                return _C_Domiciliation;
            }
            set
            {
                if (_C_Domiciliation != value.ToLower())
                {
                    _C_Domiciliation = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        public String CodeBanque
        {
            get
            {
                return _C_CodeBanque;
            }
            set
            {
                if (_C_CodeBanque != value.ToLower())
                {
                    _C_CodeBanque = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        public String CodeGuichet
        {
            get
            {
                return _C_CodeGuichet;
            }
            set
            {
                if (_C_CodeGuichet != value.ToLower())
                {
                    _C_CodeGuichet = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        public String NumeroCompte
        {
            get
            {
                return _C_NumeroCompte;
            }
            set
            {
                if (_C_NumeroCompte != value.ToLower())
                {
                    _C_NumeroCompte = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        public String CleRib
        {
            get
            {
                return _C_CleRib;
            }
            set
            {
                if (_C_CleRib != value.ToLower())
                {
                    _C_CleRib = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        /// <summary>
        /// Internal id of the account row, initialised to an empty string rather than null.
        /// </summary>
        internal String _I_No_CompteBanque = "";

        #region Cycle de vie d'un objet

        public TCompteBanque()
        {
        }

        /// <summary>
        /// Builds an instance bound to the given reader and loads it through Read with a where
        /// clause on comptebanque.no_comptebanque. The id passes through StringSQL.AddSlash and is
        /// then placed between single quotes. The instance is returned without any check on what
        /// Read loaded.
        /// </summary>
        public static TCompteBanque CreateCompteBanque(String No_CompteBanque, SQLDirectReader Source)
        {
            var compteBanque = new TCompteBanque();
            compteBanque.Traitment = Source;
            compteBanque.Read("comptebanque.no_comptebanque = '" + StringSQL.AddSlash(No_CompteBanque) + "'");
            return compteBanque;
        }
        #endregion Fin cycle de vie
    }
    #endregion TCompteBanque
    
	[Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
    #region TGencods
    public class TGencods : TClassWrites<TGencod>
    {
        #region Cycle de vie d'un objet

        public TGencods() { }

        #endregion
    }
    #endregion

    #region TGencod

    /// <summary>
    /// Code writer whose type defaults to eGENCOD. When _C_Type is switched to eDOUBLON,
    /// InstructionWrite builds a doublon instruction instead, with the same critcode link attached.
    /// </summary>
    [Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
    public class TGencod : StuctureTable.ACode
    {
        #region attributs métiers

        public string No_CritMod
        {
            get { return _No_CritMod; }
            set { _No_CritMod = value; }
        }
        /// <summary>
        /// Both link columns start empty rather than null. Their setters store values as given,
        /// without lowercasing and without setting _Modifier.
        /// </summary>
        protected String _No_CritMod = "";

        public string No_LibTaille
        {
            get { return _No_LibTaille; }
            set { _No_LibTaille = value; }
        }
        protected String _No_LibTaille = "";

        #endregion

        #region Cycle de vie de l'objet

        public TGencod()
        {
            // Sets the default code type. InstructionWrite compares it against eDOUBLON to choose
            // the instruction class.
            _C_Type = (int)ETypeCode.eGENCOD;
        }
        #endregion

        /// <summary>
        /// Exposes the inherited _AutoCalCul array. Only the non-doublon branch of InstructionWrite
        /// copies its entries into the instruction.
        /// </summary>
        public AutoCalCul[] AutoCalCul
        {
            get { return _AutoCalCul; }
            set { _AutoCalCul = value; }
        }

        /// <summary>
        /// Writes the code id straight into _I_No_Code without setting _Modifier.
        /// </summary>
        public void SetNo_Code(String No_Code)
        {
            _I_No_Code = No_Code;
        }

        #region // Création des instructions

        /// <summary>
        /// Returns an empty list when IsCreateInstruction is false. Otherwise it returns exactly
        /// one instruction, either InstDoublon or InstGencod, and that instruction carries a
        /// critcode link child. Unlike TPaMonnaies and RArticle, it calls neither
        /// OnInstructionsRendered nor InsertList.
        /// </summary>
        public override Instructions InstructionWrite()
        {
            AutoClean();

            Instructions instructions = new Instructions();

            if (IsCreateInstruction())
            {
                Fields insFields = new Fields();
                AutoFields(insFields);
                Instruction instruction = null;

                // The eDOUBLON branch receives the same fields and link columns as the gencod
                // branch but none of the AutoCalCul entries.
                if (_C_Type == (int)ETypeCode.eDOUBLON)
                {
                    instruction = new InstDoublon(insFields, _No_CritMod, _No_LibTaille);
                    _Instruction = instruction;
                }
                else
                {
                    var instGencod = new InstGencod(insFields, _No_CritMod, _No_LibTaille);
                    // A null array is skipped, so an instance with no auto-calculations still
                    // produces its instruction.
                    if (_AutoCalCul != null)
                        instGencod.AutoCalCuls.AddRange(_AutoCalCul);
                    instruction = instGencod;
                    _Instruction = instruction;
                }

                // The critcode link is attached to whichever instruction was built, and no_code is
                // passed as an empty string.
                var fldInsFields = new Fields();
                fldInsFields.Add(new Field("no_critmod", _No_CritMod));
                fldInsFields.Add(new Field("no_libtaille", _No_LibTaille));
                fldInsFields.Add(new Field("no_code", ""));

                instruction.Instructions.Add(new InstInsLien("critcode", fldInsFields));

                instructions.Add(instruction);
            }

            return instructions;
        }
        #endregion
    }
    #endregion TGencod

    [Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
    #region TPaMonnaiess
    public class TPaMonnaiess : TClassWrites<TPaMonnaies>
    {
        #region Cycle de vie d'un objet

        public TPaMonnaiess() { }

        #endregion
    }
    #endregion

    #region TPaMonnaies

    /// <summary>
    /// Purchase-price writer for one article and one currency. Unlike the bank writers, its string
    /// setters store values without lowercasing, so a change of case alone does set _Modifier.
    /// </summary>
    [Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
    public class TPaMonnaies : TClassWrite
    {
        #region attributs C_ du SQL

        internal String _C_No_Article;
        internal String _C_No_Monnaies;
        internal Decimal _C_Pa_HC;
        internal Decimal _C_PA;

        public String No_Article
        {
            get
            {
                return _C_No_Article;
            }
            set
            {
                if (_C_No_Article != value)
                {
                    _C_No_Article = value;
                    _Modifier = true;
                }
            }
        }
        public String No_Monnaies
        {
            get
            {
                return _C_No_Monnaies;
            }
            set
            {
                if (_C_No_Monnaies != value)
                {
                    _C_No_Monnaies = value;
                    _Modifier = true;
                }
            }
        }
        public Decimal Pa_HC
        {
            get
            {
                return _C_Pa_HC;
            }
            set
            {
                // Decimal equality compares values, so assigning 1.00 over a stored 1.0 leaves
                // _Modifier unchanged.
                if (_C_Pa_HC != value)
                {
                    _C_Pa_HC = value;
                    _Modifier = true;
                }
            }
        }
        public Decimal PA
        {
            get
            {
                return _C_PA;
            }
            set
            {
                if (_C_PA != value)
                {
                    _C_PA = value;
                    _Modifier = true;
                }
            }
        }
        #endregion attributs C_ du SQL
        /// <summary>
        /// Public field outside the tracked columns; assigning it does not set _Modifier.
        /// </summary>
        public Decimal PaModif;

        /// <summary>
        /// Stores the row id in _I_No_PaMonnaies without setting _Modifier.
        /// </summary>
        public void SetNo_Interne(String No_Interne)
        {
            _I_No_PaMonnaies = No_Interne;
        }

        #region // Création des instructions

        /// <summary>
        /// An empty No_Interne yields an InstInsToUpdate. Otherwise the id is appended as a field
        /// named after the first entry of _ListChamps, and an InstructionUpdate keyed on that id is
        /// built. For example, "" takes the first path and "42" takes the second.
        /// </summary>
        public override Instructions InstructionWrite()
        {
            AutoClean();

            Instructions instructions = new Instructions();

            if (IsCreateInstruction())
            {
                Fields insFields = new Fields();
                AutoFields(insFields);

                Instruction instruction = null;
                if (No_Interne.Length == 0)
                    instruction = new InstInsToUpdate(GetNameTable(), insFields);
                else
                {
                    insFields.Add(new Field(_ListChamps[0].Name, No_Interne));
                    instruction = new InstructionUpdate(GetNameTable(), insFields, No_Interne);
                }
                _Instruction = instruction;
                instructions.Add(instruction);
                // Both branches pass a list to OnInstructionsRendered and then to InsertList. When
                // an instruction was created, that list is the instruction's own children;
                // otherwise it is the empty list that is returned.
                OnInstructionsRendered(instruction.Instructions);
                InsertList(instruction.Instructions);
            }
            else
            {
                OnInstructionsRendered(instructions);
                InsertList(instructions);
            }


            return instructions;
        }

        #endregion // Fin Création des instructions

        internal String _I_No_PaMonnaies = "";

        #region Cycle de vie d'un objet

        public TPaMonnaies()
        {
        }

        #endregion Fin cycle de vie
    }
    #endregion  TPaMonnaies

    [Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
    #region RArticles
    public class RArticles : TClassWrites<RArticle>
    {
        #region Cycle de vie d'un objet

        public RArticles() { }

        #endregion Fin cycle de vie
    }
    #endregion RArticles
    
    [Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
	#region Article
    public class RArticle : TClassWrite
    {
        #region attributs métiers

        /// <summary>
        /// Public flag outside the tracked columns; assigning it does not set _Modifier.
        /// </summary>
        public bool Transfert;

        #endregion attributs métiers

        #region attributs C du sql
        /// <summary>
        /// Only No_Critmod lowercases its input. The other setters compare and store values exactly
        /// as given.
        /// </summary>
        internal String _C_No_Critmod;
        internal String _C_No_Magasin;
        internal String _C_No_LibTaille;
        internal Decimal _C_PA_HC;
        internal Decimal _C_PA;
        internal Decimal _C_PAMP;
        internal Int32 _C_QSM;
        internal Decimal _C_PVA;

        public Decimal PVA
        {
            get
            {
                return _C_PVA;
            }
            set
            {
                if (_C_PVA != value)
                {
                    _C_PVA = value;
                    _Modifier = true;
                }
            }
        }

        public String No_LibTaille
        {
            get
            {
                return _C_No_LibTaille;
            }
            set
            {
                if (_C_No_LibTaille != value)
                {
                    _C_No_LibTaille = value;
                    _Modifier = true;
                }
            }
        }
        public String No_Magasin
        {
            get
            {
                return _C_No_Magasin;
            }
            set
            {
                if (_C_No_Magasin != value)
                {
                    _C_No_Magasin = value;
                    _Modifier = true;
                }
            }
        }
        public String No_Critmod
        {
            get
            {
                return _C_No_Critmod;
            }
            set
            {
                if (_C_No_Critmod != value.ToLower())
                {
                    _C_No_Critmod = value.ToLower();
                    _Modifier = true;
                }
            }
        }
        public Decimal PA_HC
        {
            get
            {
                return _C_PA_HC;
            }
            set
            {
                if (_C_PA_HC != value)
                {
                    _C_PA_HC = value;
                    _Modifier = true;
                }
            }
        }
        public Decimal PAMP
        {
            get
            {
                return _C_PAMP;
            }
            set
            {
                if (_C_PAMP != value)
                {
                    _C_PAMP = value;
                    _Modifier = true;
                }
            }
        }
        public Int32 QSM
        {
            get
            {
                return _C_QSM;
            }
            set
            {
                if (_C_QSM != value)
                {
                    _C_QSM = value;
                    _Modifier = true;
                }
            }
        }
        public Decimal PA
        {
            get
            {
                return _C_PA;
            }
            set
            {
                if (_C_PA != value)
                {
                    _C_PA = value;
                    _Modifier = true;
                }
            }
        }
        #endregion

        #region fonctions du contrôleur de mise à jour

        /// <summary>
        /// Stores the article id and then clears _Modifier, so any property change made before this
        /// call is no longer flagged. Set the id first, then the columns that should be written.
        /// </summary>
        public void SetNoArticle(String No_Article)
        {
            _I_No_Article = No_Article;
            _Modifier = false;
        }
        #endregion

        #region // Création des instructions

        /// <summary>
        /// Builds an InstArticle whenever IsCreateInstruction allows it. There is no split between
        /// insert and update as in TPaMonnaies, only an optional key field appended when No_Interne
        /// is non-empty.
        /// </summary>
        public override Instructions InstructionWrite()
        {
            AutoClean();

            Instructions instructions = new Instructions();

            if (IsCreateInstruction())
            {
                Fields insFields = new Fields();
                AutoFields(insFields);
                // PasDePAMP and PasDeQSM default to true, so pamp and qsm are dropped from the
                // collected fields unless a caller sets the flag to false first. For example, with
                // PasDeQSM false and PasDePAMP true, qsm is kept and pamp is removed.
                if (PasDePAMP)
                {
                    Field oField = insFields.ReturnObject("pamp");
                    // Remove runs only when a pamp field was found among the collected fields. The
                    // qsm check below follows the same rule.
                    if (oField != null)
                    {
                        insFields.Remove(oField);
                    }
                }
                if (PasDeQSM)
                {
                    Field oField = insFields.ReturnObject("qsm");
                    if (oField != null)
                    {
                        insFields.Remove(oField);
                    }
                }
                Instruction instruction = null;
                if (No_Interne.Length != 0)
                {
                    // The key field is named after the first entry of _ListChamps and carries
                    // No_Interne.
                    insFields.Add(new Field(_ListChamps[0].Name, No_Interne));
                }
                instruction = new InstArticle(insFields);

                _Instruction = instruction;
                instructions.Add(instruction);

                // As in TPaMonnaies, the instruction's children go to OnInstructionsRendered and
                // then InsertList. When no instruction is created, the empty returned list is used
                // instead.
                OnInstructionsRendered(instruction.Instructions);
                InsertList(instruction.Instructions);
            }
            else
            {
                OnInstructionsRendered(instructions);
                InsertList(instructions);
            }

            return instructions;
        }

        #endregion // Fin Création des instructions
        #region Cycle de vie d'un objet

        public RArticle()
        {
        }
        #endregion Fin cycle de vie

        internal String _I_No_Article = "";


        /// <summary>
        /// Both flags default to true and control the field removal performed in InstructionWrite.
        /// </summary>
        public Boolean PasDePAMP = true;
        public Boolean PasDeQSM = true;
    }
    #endregion

    [Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
    #region ALigMvt
    public class ALigMvt : TClassWrite
    {
        #region attributs C du sql
        /// <summary>
        /// _I_No_LigMvt is the line id, which the constructor sets to empty. The _C_ fields hold
        /// column values.
        /// </summary>
        internal String _I_No_LigMvt;
        internal String _C_No_Entmvt;
        internal String _C_No_Critmod;
        internal String _C_No_Ligcde;
        internal String _C_Code_Ligne;
        internal String _C_Ligmulti;

        public String No_Entmvt
        {
            get
            {
                return _C_No_Entmvt;
            }
            set
            {
                // Every setter in this class lowercases its input before comparing. Setting
                // No_Ligcde to "%NIL%" over the constructor's "%nil%" therefore leaves _Modifier
                // unchanged.
                if (_C_No_Entmvt != value.ToLower())
                {
                    _C_No_Entmvt = value.ToLower();
                    _Modifier = true;
                }
            }
        }
        public String No_Critmod
        {
            get
            {
                return _C_No_Critmod;
            }
            set
            {
                if (_C_No_Critmod != value.ToLower())
                {
                    _C_No_Critmod = value.ToLower();
                    _Modifier = true;
                }
            }
        }
        public String No_Ligcde
        {
            get
            {
                return _C_No_Ligcde;
            }
            set
            {
                if (_C_No_Ligcde != value.ToLower())
                {
                    _C_No_Ligcde = value.ToLower();
                    _Modifier = true;
                }
            }
        }
        public String Code_Ligne
        {
            get
            {
                return _C_Code_Ligne;
            }
            set
            {
                if (_C_Code_Ligne != value.ToLower())
                {
                    _C_Code_Ligne = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        public String Ligmulti
        {
            get
            {
                return _C_Ligmulti;
            }
            set
            {
                if (_C_Ligmulti != value.ToLower())
                {
                    _C_Ligmulti = value.ToLower();
                    _Modifier = true;
                }
            }
        }
        #endregion

        #region Cycle de vie d'un objet

        /// <summary>
        /// The constructor writes straight into fields, so construction itself never sets
        /// _Modifier. No_Ligcde starts as the literal "%nil%" and Jointure is set to "RIGHT". Two
        /// auto-calculations are registered: an AutoCode on code_ligne built with no_entmvt, and an
        /// AutoMulti on ligmulti.
        /// </summary>
        public ALigMvt()
        {
            _I_No_LigMvt = "";
            _C_No_Ligcde = "%nil%";
            Jointure = "RIGHT";
            _AutoCalCul = new AutoCalCul[] { new AutoCode("code_ligne", "no_entmvt", "", ""), new AutoMulti("ligmulti") };
        }
        #endregion Fin cycle de vie
    }
    #endregion
}
