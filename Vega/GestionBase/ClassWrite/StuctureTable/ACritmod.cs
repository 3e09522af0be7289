#define warning

using System;

using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;
using RepCommon;

namespace GestionBase.ClassWrite.StuctureTable
{
	[Obsolete]
	public abstract class ACritmod : TClassWrite
	{


		#region Internal

		internal string _I_No_CritMod = "";
		internal string _C_No_Modele = "";
		/// <summary>
		/// "%nil%" is the marker for an unset reference. Vrac tests _C_No_ColisGrille against this
		/// exact text, so the default must stay as written.
		/// </summary>
		internal string _C_No_Collection = "%nil%";
		internal string _C_Libelle = "";
		internal string _C_No_Saison = "%nil%";
		internal string _C_No_SequencePhoto = "%nil%";
		internal string _C_No_Niveau1 = "%nil%";
		internal string _C_No_Niveau2 = "%nil%";
		internal string _C_No_Niveau3 = "%nil%";
		internal string _C_No_Niveau4 = "%nil%";
		internal bool _C_Pm = false;
		internal TypeQuarantaine _C_Quarantaine = TypeQuarantaine.NonRenseigne;

		internal DateTime _C_Premiere_Date_Liv = DateTime.MinValue;
		internal DateTime _C_Derniere_Date_Liv = DateTime.MinValue;

		internal string _C_Tag = "";

		internal bool _C_T_Dispo = false;
		internal string _C_No_ColisGrille = "%nil%";
		internal bool _C_Vrac = true;

		#endregion Internal

		#region Protected

		// Protected : C'est équivalent à private, sauf pour les classes héritées

		protected
		ACritmod()
		{
		}

		#endregion Protected

		public Boolean SauvePhoto = true;

		[NonClone]
		public MagicNumber Magic = MagicNumber.CreateMagic();

		#region Public properties get

		public bool T_Dispo
		{
			get
			{
				// True only when both the current user's ADispo setting and the stored flag are
				// set. The same row can read differently for different users.
				return Parametre.CurrentUser.Params.Comportement.ADispo && _C_T_Dispo;
			}
		}
		public DateTime Premiere_Date_Liv { get { return this._C_Premiere_Date_Liv; } }
		public DateTime Derniere_Date_Liv { get { return this._C_Derniere_Date_Liv; } }

		#endregion public properties get

		// 1 _ Data ________________________________
		public string Tag
		{
			get
			{
				return this._C_Tag;
			}
			set
			{
				// Stored in lower case; a null value throws. A change only in case does not mark
				// the object modified.
				if (_C_Tag != value.ToLower())
				{
					_C_Tag = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public bool Vrac
		{
			get
			{
				// Colis en %nil% , forcer vrac
				if (_C_No_ColisGrille == "%nil%")
					return true;

				// When no colis grille is set, the stored flag is ignored but kept. It shows again
				// once a grille is assigned.
				return _C_Vrac;
			}
			set
			{
				if (_C_Vrac != value)
				{
					_C_Vrac = value;
					_Modifier = true;
				}
			}
		}

		public string No_Collection
		{
			get
			{
				return this._C_No_Collection;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Collection != value.ToLower())
				{
					_C_No_Collection = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public string Libelle
		{
			get
			{
				return this._C_Libelle;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_Libelle != value.ToLower())
				{
					_C_Libelle = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public bool Pm
		{
			get
			{
				return this._C_Pm;
			}
			set
			{
				if (_C_Pm != value)
				{
					_C_Pm = value;
					this._Modifier = true;
				}
			}
		}
		public string No_Saison
		{
			get
			{
				return this._C_No_Saison;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Saison != value.ToLower())
				{
					_C_No_Saison = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public string No_ColisGrille
		{
			get
			{
				return this._C_No_ColisGrille;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_ColisGrille != value.ToLower())
				{
					_C_No_ColisGrille = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public string No_SequencePhoto
		{
			get
			{
				return this._C_No_SequencePhoto;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_SequencePhoto != value.ToLower())
				{
					_C_No_SequencePhoto = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public virtual string No_Niveau1
		{
			get
			{
				return this._C_No_Niveau1;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Niveau1 != value.ToLower())
				{
					_C_No_Niveau1 = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public virtual string No_Niveau2
		{
			get
			{
				return this._C_No_Niveau2;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Niveau2 != value.ToLower())
				{
					_C_No_Niveau2 = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public virtual string No_Niveau3
		{
			get
			{
				return this._C_No_Niveau3;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Niveau3 != value.ToLower())
				{
					_C_No_Niveau3 = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public virtual string No_Niveau4
		{
			get
			{
				return this._C_No_Niveau4;
			}
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Niveau4 != value.ToLower())
				{
					_C_No_Niveau4 = value.ToLower();
					this._Modifier = true;
				}
			}
		}
		public TypeQuarantaine Quarantaine
		{
			get
			{
				return this._C_Quarantaine;
			}
			set
			{
				if (_C_Quarantaine != value)
				{
					_C_Quarantaine = value;
					this._Modifier = true;
				}
			}
		}
		public string No_Critmod { get { return this._I_No_CritMod; } }
		public string No_Modele
		{
			get { return this._C_No_Modele; }
			set
			{
				if (_C_No_Modele != value)
				{
					_C_No_Modele = value;
					this._Modifier = true;
				}
			}
		}

		/// <summary>
		/// Sets the id without flagging _Modifier.
		/// </summary>
		public void SetNoInterne(string No_Interne)
		{
			this._I_No_CritMod = No_Interne;
		}

		// 2 _ Instruction _________________________

		public override void AutoFields(Fields fields)
		{
			// The base call must come first, since the removals below act on the fields it adds.
			base.AutoFields(fields);

			// Unified Article

			Field c_Premiere_Date_Liv = fields.ReturnObject("premiere_date_liv");
			Field c_Derniere_Date_Liv = fields.ReturnObject("derniere_date_liv");

			// Delivery dates are never written from this class; removing them keeps the stored
			// values unchanged.
			if (c_Premiere_Date_Liv != null)
			{
				fields.Remove(c_Premiere_Date_Liv);
			}

			if (c_Derniere_Date_Liv != null)
			{
				fields.Remove(c_Derniere_Date_Liv);
			}

			// Phot
			if (!this.SauvePhoto)
			{
				Field c_No_SequencePhoto = fields.ReturnObject("no_sequencephoto");

				// Sauvegarde donnée possible
				if (c_No_SequencePhoto != null)
				{
					fields.Remove(c_No_SequencePhoto);
				}
			}

			// Condition
			Field c_T_Dispo = fields.ReturnObject("t_dispo");
			if (c_T_Dispo != null)
			{
				fields.Remove(c_T_Dispo);
			}
		}
	}

}	// namespace GestionBase.ClassWrite.StuctureTable
