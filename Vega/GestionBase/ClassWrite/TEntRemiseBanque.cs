/*
 * Defines the writer for a bank remittance header holding a bank account id, a label, a remittance
 * code and a date. Each setter sets the inherited _Modifier flag only when the value actually
 * changes. The text setters lowercase their input before comparing. A static factory binds a
 * reader and loads one header by its id through Read.
 */
using System;
using RepGestionSQL;
using RepCommon;

namespace GestionBase.ClassWrite
{
    [Obsolete("Attention, La classe ClassTable.cs n'est pas conforme aux nouvelles règles de codage. Priorité 3")]
    #region TEntRemiseBanque
    public sealed class TEntRemiseBanque : TClassWrite
    {
        internal String _C_No_CompteBanque;
        internal String _C_Libelle;
        internal DateTime _C_Date;
        internal string _C_Code_Remise;

        public String No_CompteBanque
        {
            get
            {
                return _C_No_CompteBanque;
            }
            set
            {
                // Lowercasing happens before the comparison, so a change of case alone is not a
                // modification. A null value throws NullReferenceException at ToLower.
                if (_C_No_CompteBanque != value.ToLower())
                {
                    _C_No_CompteBanque = value.ToLower();
                    _Modifier = true;
                }
            }
        }
        public String Libelle
        {
            get
            {
                return _C_Libelle;
            }
            set
            {
                if (_C_Libelle != value.ToLower())
                {
                    _C_Libelle = value.ToLower();
                    _Modifier = true;
                }
            }
        }
        public String Code_Remise
        {
            get
            {
                return _C_Code_Remise;
            }
            set
            {
                if (_C_Code_Remise != value.ToLower())
                {
                    _C_Code_Remise = value.ToLower();
                    _Modifier = true;
                }
            }
        }

        public DateTime Date
        {
            get
            {
                return _C_Date;
            }
            set
            {
                    // DateTime equality compares ticks, so reassigning the same instant leaves
                    // _Modifier unchanged.
                    if (_C_Date != value)
                {
                    _C_Date = value;
                    _Modifier = true;
                }
            }
        }

        internal String _I_No_EntRemiseBanque = "";

        #region Cycle de vie d'un objet

        public TEntRemiseBanque()
        {
        }

        /// <summary>
        /// Attaches Source as Traitment, then calls Read with a where clause on
        /// entremisebanque.no_entremisebanque. The id passes through StringSQL.AddSlash and is
        /// wrapped in single quotes. The instance is returned without any check on what Read
        /// loaded.
        /// </summary>
        public static TEntRemiseBanque CreateEntRemiseBanque(String No_EntRemiseBanque, SQLDirectReader Source)
        {
            var remiseBanque = new TEntRemiseBanque();
            remiseBanque.Traitment = Source;
            remiseBanque.Read("entremisebanque.no_entremisebanque = '" + StringSQL.AddSlash(No_EntRemiseBanque) + "'");
            return remiseBanque;
        }
        #endregion Fin cycle de vie
    }
    #endregion TEntRemiseBanque
}
