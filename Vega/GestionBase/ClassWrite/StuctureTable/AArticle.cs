/*
 * Holds one article row as internal _C_ fields. Quantities, sale dates, PAMP and the first PA are
 * read-only here. The shop, size label, critmod, PA, PA_HC and PV prices have setters that raise
 * the inherited _Modifier flag only when the value actually changes. Stock is derived from five of
 * the quantities. InstructionWrite turns the row into an InstArticle built from AutoFields, adds
 * the key field when No_Interne is set, and gathers further instructions through InsertList.
 */
#define warning

using System;
using System.Data;

using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;
using RepCommon;

namespace GestionBase.ClassWrite.StuctureTable
{

	[Obsolete]
	public abstract class AArticle : TClassWrite
	{
		#region Internal

		internal string _I_No_Article = "";

		internal string _C_No_Critmod = "";
		internal string _C_No_Magasin = "";
		internal string _C_No_LibTaille = "";

		/// <summary>
		/// The quantity fields are internal so other code in the assembly can fill them; this class
		/// only reads them.
		/// </summary>
		internal int _C_CDE = 0;
		internal int _C_STD = 0;
		internal int _C_QLV = 0;
		internal int _C_QRC = 0;
		internal int _C_QRD = 0;
		internal int _C_QVT = 0;
		internal int _C_QVS = 0;
		internal int _C_QSM = 0;
		internal int _C_QREV = 0;
		internal int _C_QLOC = 0;
		internal int _C_QRET = 0;

		/// <summary>
		/// Both sale dates stay at DateTime.MinValue until something assigns them.
		/// </summary>
		internal DateTime _C_Premiere_Date_Vte = DateTime.MinValue;
		internal DateTime _C_Derniere_Date_Vte = DateTime.MinValue;

		internal decimal _C_Premier_PA = 0;
		internal decimal _C_PA_HC = 0;
		internal decimal _C_PA = 0;
		internal decimal _C_PAMP = 0;
		internal decimal _C_PVA = 0;
		internal decimal _C_PVB = 0;
		internal decimal _C_PVC = 0;
		internal decimal _C_PVD = 0;
		internal decimal _C_PVE = 0;
		internal decimal _C_PVF = 0;


		#endregion Internal

		#region Protected

		// Protected : C'est équivalent à private, sauf pour les classes héritées

		protected
		AArticle()
		{
		}

		#endregion Protected

		// 1 _ Data ________________________________


		public string No_LibTaille
		{
			get { return this._C_No_LibTaille; }
			set
			{
				// Comparing first means that assigning the value already held leaves _Modifier
				// untouched.
				if (_C_No_LibTaille != value)
				{
					_C_No_LibTaille = value;
					this._Modifier = true;
				}
			}
		}

		public string No_Magasin
		{
			get { return this._C_No_Magasin; }
			set
			{
				if (_C_No_Magasin != value)
				{
					_C_No_Magasin = value;
					this._Modifier = true;
				}
			}
		}


		#region Public properties get

		public int CDE { get { return this._C_CDE; } }
		public int STD { get { return this._C_STD; } }
		public int QLV { get { return this._C_QLV; } }
		public int QRC { get { return this._C_QRC; } }
		public int QRD { get { return this._C_QRD; } }
		public int QVT { get { return this._C_QVT; } }
		public int QVS { get { return this._C_QVS; } }
		public int QSM { get { return this._C_QSM; } }
		public int QREV { get { return this._C_QREV; } }
		public int QLOC { get { return this._C_QLOC; } }
		public int QRET { get { return this._C_QRET; } }
		/// <summary>
		/// Only STD, QLV and QRC add, and only QRD and QVT subtract; the other counters play no
		/// part. Example: STD 10, QLV 5, QRC 2, QRD 1 and QVT 4 give 10+5+2-1-4 = 12, and the
		/// result may be negative.
		/// </summary>
		public int Stock { get { return _C_STD + _C_QLV + _C_QRC - _C_QRD - _C_QVT; } }

		public string No_Critmod
		{
			get
			{
				return this._C_No_Critmod;
			}
			// ToLower runs before the comparison, so a null value throws, and a value that differs
			// from the stored one only in case does not mark the object modified.
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Critmod != value.ToLower())
				{
					_C_No_Critmod = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public DateTime Premiere_Date_Vte { get { return this._C_Premiere_Date_Vte; } }
		public DateTime Derniere_Date_Vte { get { return this._C_Derniere_Date_Vte; } }

		public decimal Premier_PA { get { return this._C_Premier_PA; } }
		public decimal PA_HC
		{
			get { return this._C_PA_HC; }
			set
			{
				// Decimal equality compares values, so setting 1.00 over a stored 1.0 is not a
				// change.
				if (_C_PA_HC != value) { _C_PA_HC = value; _Modifier = true; }
			}
		}
		public decimal PA
		{
			get { return this._C_PA; }
			set
			{
				if (_C_PA != value) { _C_PA = value; _Modifier = true; }
			}
		}
		public decimal PVA
		{
			get
			{
				return this._C_PVA;
			}
			set
			{
				if (_C_PVA != value)
				{
					_C_PVA = value;
					this._Modifier = true;
				}
			}
		}
		public decimal PVB
		{
			get
			{
				return this._C_PVB;
			}
			set
			{
				if (_C_PVB != value)
				{
					_C_PVB = value;
					this._Modifier = true;
				}
			}
		}
		public decimal PVC
		{
			get
			{
				return this._C_PVC;
			}
			set
			{
				if (_C_PVC != value)
				{
					_C_PVC = value;
					this._Modifier = true;
				}
			}
		}
		public decimal PVD
		{
			get
			{
				return this._C_PVD;
			}
			set
			{
				if (_C_PVD != value)
				{
					_C_PVD = value;
					this._Modifier = true;
				}
			}
		}
		public decimal PVE
		{
			get
			{
				return this._C_PVE;
			}
			set
			{
				if (_C_PVE != value)
				{
					_C_PVE = value;
					this._Modifier = true;
				}
			}
		}
		public decimal PVF
		{
			get
			{
				return this._C_PVF;
			}
			set
			{
				if (_C_PVF != value)
				{
					_C_PVF = value;
					this._Modifier = true;
				}
			}
		}
		public decimal PAMP { get { return this._C_PAMP; } }

		#endregion public properties get

		// 2 _ Instruction _________________________

		public override RepGestionBase.Replication.Instructions InstructionWrite()
		{
			this.AutoClean();

			RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();

			if (this.IsCreateInstruction()) // 3 _ Nouvelle Instruction
			{
				RepGestionBase.Replication.Fields fields = new RepGestionBase.Replication.Fields();
				this.AutoFields(fields);

				RepGestionBase.Replication.Instruction instruction;

				// With no No_Interne the instruction carries only the fields from AutoFields.
				// Otherwise the first entry of _ListChamps names the key column that receives
				// No_Interne, so that list's order matters.
				if (this.No_Interne.Length == 0)
					instruction = new RepGestionBase.Replication.InstArticle(fields);
				else
				{
					fields.Add(new RepGestionBase.Replication.Field(this._ListChamps[0].Name, this.No_Interne));
					instruction = new RepGestionBase.Replication.InstArticle(fields);
				}

				this._Instruction = instruction;
				instructions.Add(instruction);
				// In the create case InsertList fills the new instruction's own Instructions list.
				// In the other branch it fills the returned collection directly, which is still
				// empty at that point.
				this.InsertList(instruction.Instructions);
			}
			else // 4 _ Recup Instruction
			{
				this.InsertList(instructions);
			}
			return instructions;
		}
	}




}	// namespace GestionBase.ClassWrite.StuctureTable
