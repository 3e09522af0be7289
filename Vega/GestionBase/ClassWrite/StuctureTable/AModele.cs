#define warning

using System;

using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;
using RepCommon;

namespace GestionBase.ClassWrite.StuctureTable
{
	/// <summary>
	/// Fields are found by prefix through TClassWrite reflection: each _C_ field is a column and
	/// the _I_ field is the internal number, which is always placed first in ListChamps.
	/// </summary>
	[Obsolete]
	public abstract class AModele : TClassWrite
	{
		#region Internal

		/// <summary>
		/// An empty value makes InstructionWrite emit an insert; any other value makes it emit an
		/// update keyed on this number.
		/// </summary>
		internal string _I_No_Modele = "";

		/// <summary>
		/// "%nil%" is also what AutoRemplisage stores for a database null string, and ReadOk treats
		/// it as not read.
		/// </summary>
		internal string _C_No_Sous_Famille = "%nil%";
		internal string _C_No_Marque = "%nil%";
		internal string _C_No_Grille_Taille = "%nil%";
		internal string _C_No_Groupe_Taxe = "%nil%";
		internal string _C_No_Etiquette = "%nil%";
		internal string _C_Code_Modele = "";
		internal string _C_Libelle = "";
		internal string _C_No_Categorie1 = "%nil%";
		internal string _C_No_Categorie2 = "%nil%";
		internal string _C_No_Categorie3 = "%nil%";
		internal string _C_No_Categorie4 = "%nil%";
		internal int _C_TailleEnVente = 1;
		internal int _C_TailleEnAchat = 1;
		internal int _C_Flag = 0;
		/// <summary>
		/// Three numeric values; the write path sends the whole array through
		/// FormatSQLNumericArray, and a database null leaves this default array in place.
		/// </summary>
		internal int[] _C_Volume = new int[3];
		internal int _C_Encombrement = 0;

		internal int _C_Unite;
		internal int _C_poids;
		
		#endregion Internal

		#region Protected

		// Protected : C'est équivalent à private, sauf pour les classes héritées

		protected
		AModele()
		{
		}

		#endregion Protected

		// 1 _ Data ________________________________

		#region Public properties get

		public RepCommon.SystemeMetrique Unite
		{
			// The cast is unchecked, so a stored int with no matching SystemeMetrique member is
			// still returned.
			get { return (SystemeMetrique)this._C_Unite; }
		}
		public int TailleEnVente
		{
			get { return this._C_TailleEnVente; }
		}
		public int TailleEnAchat
		{
			get { return this._C_TailleEnAchat; }
		}
		public int Poids
		{
			get
			{
				return this._C_poids;
			}
			set
			{
				if (_C_poids != value)
				{
					_C_poids = value;
					this._Modifier = true;
				}
			}
		}
		public int[] Volume
		{
			get
			{
				return this._C_Volume;
			}
			set
			{
				// This compares references only: changing items of the returned array in place
				// never sets _Modifier, while assigning a new array with the same contents does.
				if (_C_Volume != value)
				{
					_C_Volume = value;
					this._Modifier = true;
				}
			}
		}
		public TypeModeles TypeModeles
		{
			get
			{
				// Only the low four bits of _C_Flag hold the model type; the upper bits are kept
				// for other uses.
				return (TypeModeles)(this._C_Flag & 0x0F);
			}
			set
			{
				if (this.TypeModeles != value)
				{
					this._Modifier = true;
					// The type bits are cleared and then the value is added, not OR-ed: a flag of
					// 0x35 set to 2 gives 0x30 + 2 = 0x32; a value above 15 would spill into the
					// upper bits.
					this._C_Flag = (this._C_Flag & ~0x0f)
						+ (int)value;
				}
			}
		}

		#endregion public properties get

		public string No_Sous_Famille
		{
			get { return this._C_No_Sous_Famille; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Sous_Famille != value.ToLower())
				{
					_C_No_Sous_Famille = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public string No_Marque
		{
			get { return this._C_No_Marque; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Marque != value.ToLower())
				{
					_C_No_Marque = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public string No_Grille_Taille
		{
			get { return this._C_No_Grille_Taille; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Grille_Taille != value.ToLower())
				{
					_C_No_Grille_Taille = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public string No_Groupe_Taxe
		{
			get { return this._C_No_Groupe_Taxe; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Groupe_Taxe != value.ToLower())
				{
					_C_No_Groupe_Taxe = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public string No_Etiquette
		{
			get { return this._C_No_Etiquette; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Etiquette != value.ToLower())
				{
					_C_No_Etiquette = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public string Code_Modele
		{
			get { return this._C_Code_Modele; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_Code_Modele != value.ToLower().Trim())
				{
					_C_Code_Modele = value.ToLower().Trim();
					this._Modifier = true;
				}
			}
		}

		public string Libelle
		{
			get { return this._C_Libelle; }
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

		public int Encombrement
		{
			get { return this._C_Encombrement; }
			set
			{
				if (_C_Encombrement != value)
				{
					_C_Encombrement = value;
					this._Modifier = true;
				}
			}
		}

		public virtual string No_Categorie1
		{
			get { return this._C_No_Categorie1; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Categorie1 != value.ToLower())
				{
					_C_No_Categorie1 = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public virtual string No_Categorie2
		{
			get { return this._C_No_Categorie2; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Categorie2 != value.ToLower())
				{
					_C_No_Categorie2 = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public virtual string No_Categorie3
		{
			get { return this._C_No_Categorie3; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Categorie3 != value.ToLower())
				{
					_C_No_Categorie3 = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		public virtual string No_Categorie4
		{
			get { return this._C_No_Categorie4; }
			set
			{
				// On met en minuscule pour que la recherche s efface comprenne en fonction de casse
				if (_C_No_Categorie4 != value.ToLower())
				{
					_C_No_Categorie4 = value.ToLower();
					this._Modifier = true;
				}
			}
		}

		/// <summary>
		/// This does not set _Modifier; setting an empty value makes the next write an insert.
		/// </summary>
		public void SetNoInterne(string No_Interne)
		{
			this._I_No_Modele = No_Interne;
		}
	}

}	// namespace GestionBase.ClassWrite.StuctureTable
