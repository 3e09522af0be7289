/*
 * Defines the sub-family, theme, size-label and theme–model entities on top of TClassWrite, whose
 * constructor maps each _I_ field to the row id and each _C_ field to a column. Property setters
 * raise _Modifier only when the value really changes, and that flag is what makes
 * IsCreateInstruction report something to save. The static Create helpers attach a SQLDirectReader
 * as Traitment before calling Read, because reading needs it. TLibTaille writes itself with a
 * hand-built column list instead of the reflective one.
 */
using System;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace GestionBase.ClassWrite
{
    [Obsolete()]
    public class TSous_Famille : GestionBase.ClassWrite.StuctureTable.ASous_Familles
    {
        /// <summary>
        /// Null is read as an empty id and single quotes are doubled, so a'b becomes
        /// sous_famille.no_sous_famille = 'a''b'; the prefix must match the alias of the generated
        /// SELECT, which by TClassWrite's default is the runtime type name without its first
        /// letter, lower-cased.
        /// </summary>
        public static TSous_Famille CreateToSousFamille(string No_Sous_Famille, SQLDirectReader Source)
        {
            TSous_Famille lSous_Famille = new TSous_Famille();
            lSous_Famille.Traitment = Source;
            lSous_Famille.Read(string.Format("sous_famille.no_sous_famille = \'{0}\'", (No_Sous_Famille ?? "").Replace("'", "''")));
            return lSous_Famille;
        }
        public TSous_Famille() : base()
        {
        }
    }

    [Obsolete()]
    public class TTheme : TClassWrite
    {
        #region Attibut no_interne ou pas
        #region No_Interne
        /// <summary>
        /// The _I_ prefix makes this the id column, kept first in ListChamps, so No_Interne returns
        /// it.
        /// </summary>
        internal string _I_No_Theme = "";
        #endregion
        #region Libelle
        internal string _C_Libelle = "";
        public string Libelle
        {
            get
            {
                return _C_Libelle;
            }
            set
            {
                // Comparing first keeps a repeated assignment of the same text from flagging the
                // object as modified.
                if (_C_Libelle != value)
                {
                    _C_Libelle = value;
                    _Modifier = true;
                }
            }
        }
        #endregion
        #endregion
        public TTheme() : base()
        {
        }
    }

    [Obsolete()]
    public class TLibTailles : TClassWrites<TLibTaille>
    {
        public TLibTailles() : base()
        {
        }
    }

    [Obsolete()]
    public class TLibTaille : GestionBase.ClassWrite.TClassWrite
    {
        #region Attibut no_interne ou pas
        #region Libelle
        internal string _C_Libelle = "";
        public string Libelle
        {
            get
            {
                return _C_Libelle;
            }
            set
            {
                // The text is stored lower-cased and compared after lowering, so setting "M" over
                // "m" leaves _Modifier false; a null value throws from ToLower.
                if (_C_Libelle != value.ToLower())
                {
                    _C_Libelle = value.ToLower();
                    _Modifier = true;
                }
            }
        }
        #endregion
        #region No_Interne
        internal string _I_No_LibTaille = "";
        public string No_LibTaille
        {
            get
            {
                return _I_No_LibTaille;
            }
            // Unlike the other setters this leaves _Modifier alone, so changing only a non-empty
            // id produces no instruction by itself.
            set
            {
                _I_No_LibTaille = value;
            }
        }
        #endregion
        #region Ordre
        internal int _C_Ordre;
        public int Ordre
        {
            get
            {
                return _C_Ordre;
            }
            set
            {
                if (_C_Ordre != value)
                {
                    _C_Ordre = value;
                    _Modifier = true;
                }
            }
        }
        #endregion
        #region No_Grille_Taille
        internal string _C_No_Grille_Taille = "";
        public string No_Grille_Taille
        {
            get
            {
                return _C_No_Grille_Taille;
            }
            set
            {
                if (_C_No_Grille_Taille != value)
                {
                    _C_No_Grille_Taille = value;
                    _Modifier = true;
                }
            }
        }
        #endregion
        #endregion
        public TLibTaille() : base()
        {
        }
        /// <summary>
        /// The base constructor still runs first and builds the field maps; the fields are then
        /// written directly, so _Modifier stays false and Libelle is not lower-cased.
        /// </summary>
        public TLibTaille(string Libelle, int Ordre)
        {
            _C_Libelle = Libelle;
            _C_Ordre = Ordre;
        }
        public TLibTaille(string Libelle, int Ordre, string No_LibTaille)
        {
            _C_Libelle = Libelle;
            _C_Ordre = Ordre;
            _I_No_LibTaille = No_LibTaille;
        }
        public TLibTaille(string Libelle, int Ordre, string No_LibTaille, string No_Grille_Taille)
        {
            _C_Libelle = Libelle;
            _C_Ordre = Ordre;
            _I_No_LibTaille = No_LibTaille;
            _C_No_Grille_Taille = No_Grille_Taille;
        }
        public static TLibTaille CreateOnLibTaille(string No_LibTaille, SQLDirectReader Source)
        {
            TLibTaille lLibTaille = new TLibTaille();
            lLibTaille.Traitment = Source;
            lLibTaille.Read(string.Format("libtaille.no_libtaille = '{0}'", (No_LibTaille ?? "").Replace("'", "''")));
            return lLibTaille;
        }

        /// <summary>
        /// Unlike the base version this sets no Instruction, raises no InstructionsRendered event
        /// and writes no nested objects.
        /// </summary>
        public override Instructions InstructionWrite()
        {
            AutoClean();
            Instructions li = new Instructions();
            if (IsCreateInstruction())
            {
                Instruction instruction = null;
                Fields lChamps = new Fields();
                lChamps.Add(new Field("Libelle", _C_Libelle));
                lChamps.Add(new Field("Ordre", _C_Ordre.ToString()));
                lChamps.Add(new Field("No_Grille_Taille", _C_No_Grille_Taille));
                // An empty label gives Quarantaine "1", any other label "0".
                if (_C_Libelle.Length == 0)
                    lChamps.Add(new Field("Quarantaine", "1"));
                else
                    lChamps.Add(new Field("Quarantaine", "0"));

                // An empty id means the row does not exist yet, so an insert is built; otherwise
                // the id is added as a column and keys the update.
                if (_I_No_LibTaille.Length == 0)
                {
                    instruction = new InstructionInsert("Libtaille", lChamps);
                }
                else
                {
                    lChamps.Add(new Field ("No_LibTaille",_I_No_LibTaille));
                    instruction = new InstructionUpdate("Libtaille", lChamps, _I_No_LibTaille);
                }
                li.Add(instruction);
            }
            return li;

        }
    }

    [Obsolete()]
    public class TThemeModeles : TClassWrites<TThemeModele>
    {
        public TThemeModeles() : base()
        {
        }
    }

    [Obsolete()]
    public class TThemeModele : TClassWrite
    {
        #region Attibut no_interne ou pas
        #region No_Theme
        internal string _I_No_Theme = "";
        public string No_Theme
        {
            get
            {
                return _I_No_Theme;
            }
        }
        #endregion
        #region No_Modele
        internal string _C_No_Modele = "";
        public string No_Modele
        {
            get
            {
                return _C_No_Modele;
            }
        }
        #endregion
        #region Theme
        /// <summary>
        /// NonWrited keeps InsertList from saving the theme, but it stays in _ListClass, so reads
        /// join its table; its initializer runs before the TClassWrite constructor, which therefore
        /// finds it.
        /// </summary>
        [NonWrited()]
        internal TTheme _Theme = new TTheme();
        public TTheme Theme
        {
            get { return _Theme; }
        }
        #endregion
        #endregion
        public TThemeModele() : base()
        {
        }
        /// <summary>
        /// The id goes on both objects and the label through the internal field, so neither is
        /// marked modified.
        /// </summary>
        public TThemeModele(string No_Interne, string Libelle)
        {
            _I_No_Theme = No_Interne;
            _Theme._I_No_Theme = No_Interne;
            _Theme._C_Libelle = Libelle;
        }
    }

}
