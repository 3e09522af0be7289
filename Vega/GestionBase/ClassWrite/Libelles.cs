using System;
using RepGestionBase.Replication;

namespace GestionBase.ClassWrite
{
    // Les libellés liés par leur numéro : un libellé nouveau est créé s'il n'existe pas encore

    [Obsolete]
    public class LCategorie4 : TClassWrite {
        internal string _I_No_Categorie4 = "";
        internal string _C_Libelle = "";

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Categorie4 = "";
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
    public class LNiveau1 : TClassWrite {
        internal string _I_No_Niveau1 = "";
        internal string _C_Libelle = "";

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Niveau1 = "";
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
    public class LNiveau2 : TClassWrite {
        internal string _I_No_Niveau2 = "";
        internal string _C_Libelle = "";

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Niveau2 = "";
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
    public class LNiveau3 : TClassWrite {
        internal string _I_No_Niveau3 = "";
        internal string _C_Libelle = "";

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Niveau3 = "";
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
    public class LNiveau4 : TClassWrite {
        internal string _I_No_Niveau4 = "";
        internal string _C_Libelle = "";

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Niveau4 = "";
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
    public class LCollection : TClassWrite {
        internal string _I_No_Collection = "";
        internal string _C_Libelle = "";

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Collection = "";
                _Modifier = true;
            }
        }
    }

    [Obsolete]
    public class LSaison : TClassWrite {
        internal string _I_No_Saison = "";
        internal string _C_Libelle = "";

        public string Libelle {
            get {
                return _C_Libelle;
            }
            set {
                if (_C_Libelle.ToLower() == value.ToLower().Trim())
                    return;
                _C_Libelle = value.ToLower().Trim();
                _I_No_Saison = "";
                _Modifier = true;
            }
        }
    }
}
