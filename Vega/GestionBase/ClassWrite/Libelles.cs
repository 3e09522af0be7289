/*
 * Write-side classes for label tables whose rows are linked by number. LLibelle keeps its label
 * lowercased and trimmed. A real change blanks the first registered field and marks the object
 * modified. When No_Interne is empty, InstructionWrite emits an insert-if-absent of the label. The
 * subclasses only add their number field, while LCollection and LSaison expose their label
 * read-only and add no write logic.
 */
using System;
using RepGestionBase.Replication;

namespace GestionBase.ClassWrite
{
    /// <summary>
    /// Un libellé lié par son numéro : un libellé nouveau est créé s'il n'existe pas encore
    /// </summary>
    [Obsolete]
    public abstract class LLibelle : TClassWrite {
        internal string _C_Libelle = "";

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                // The comparison ignores case and surrounding spaces. Setting " Rouge " over
                // "rouge" returns early and leaves the object unmodified.
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _ListChamps[0].FieldInfo.SetValue(this, "");
                _Modifier = true;
            }
        }

        public override Instructions InstructionWrite() {
            AutoClean();
            Instructions list = new Instructions();
            if (No_Interne == "")
                list.Add(new InstInsNotExist(GetNameTable(), new Field[1] { new Field("Libelle", _C_Libelle) }));
            return list;
        }
    }

    [Obsolete]
    public class LCategorie4 : LLibelle {
        internal string _I_No_Categorie4 = "";
    }

    [Obsolete]
    public class LNiveau1 : LLibelle {
        internal string _I_No_Niveau1 = "";
    }

    [Obsolete]
    public class LNiveau2 : LLibelle {
        internal string _I_No_Niveau2 = "";
    }

    [Obsolete]
    public class LNiveau3 : LLibelle {
        internal string _I_No_Niveau3 = "";
    }

    [Obsolete]
    public class LNiveau4 : LLibelle {
        internal string _I_No_Niveau4 = "";
    }

    /// <summary>
    /// Collection et saison d'un critère : lues avec lui, jamais écrites par lui
    /// </summary>
    [Obsolete]
    public class LCollection : TClassWrite {
        internal string _I_No_Collection = "";
        internal string _C_Libelle = "";

        public string Libelle => _C_Libelle;
    }

    [Obsolete]
    public class LSaison : TClassWrite {
        internal string _I_No_Saison = "";
        internal string _C_Libelle = "";

        public string Libelle => _C_Libelle;
    }
}
