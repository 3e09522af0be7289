/*
 * Holds a sub-family row as internal _C_ string fields, each exposed through a property whose
 * setter stores the value as given. The setter raises the inherited _Modifier flag only when the
 * new value differs from what is held. Unlike the other setters here, none lowercases or trims, so
 * null is accepted without error. The class adds no loading or instruction logic of its own.
 */
using System;
using RepCommon;

using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace GestionBase.ClassWrite.StuctureTable
{
	[Obsolete]
	public abstract class ASous_Familles : TClassWrite
	{
		#region Internal

		internal string _I_No_Sous_Famille = "";

		/// <summary>
		/// Apart from _C_Libelle these fields have no initializer, so they hold null until
		/// assigned.
		/// </summary>
		internal string _C_No_Famille;
		internal string _C_Libelle = "";
		internal string _C_No_Grille_Taille;
		internal string _C_No_Groupe_Taxe;
		internal string _C_No_Etiquette;
		internal string _C_No_Gamme_Prix;
		internal string _C_Code_Rfs;
		internal string _C_Code_Sous_Famille;
		internal string _C_No_Saison;

		#endregion Internal

		#region Protected

		// Protected : C'est équivalent à private, sauf pour les classes héritées

		protected
		ASous_Familles()
		{
		}

		#endregion Protected



		// 1 _ Data ________________________________

		public string No_Famille
		{
			get { return this._C_No_Famille; }
			set
			{
				// String != compares content with case, so changing "abc" to "ABC" marks a change,
				// while assigning null to a field that is already null does not.
				if (_C_No_Famille != value)
				{
					_C_No_Famille = value;
					this._Modifier = true;
				}
			}
		}

		public string No_Grille_Taille
		{
			get { return this._C_No_Grille_Taille; }
			set
			{
				if (_C_No_Grille_Taille != value)
				{
					_C_No_Grille_Taille = value;
					this._Modifier = true;
				}
			}
		}

		public string No_Groupe_Taxe
		{
			get { return this._C_No_Groupe_Taxe; }
			set
			{
				if (_C_No_Groupe_Taxe != value)
				{
					_C_No_Groupe_Taxe = value;
					this._Modifier = true;
				}
			}
		}

		public string No_Etiquette
		{
			get { return this._C_No_Etiquette; }
			set
			{
				if (_C_No_Etiquette != value)
				{
					_C_No_Etiquette = value;
					this._Modifier = true;
				}
			}
		}

		public string No_Gamme_Prix
		{
			get { return this._C_No_Gamme_Prix; }
			set
			{
				if (_C_No_Gamme_Prix != value)
				{
					_C_No_Gamme_Prix = value;
					this._Modifier = true;
				}
			}
		}

		public string Code_Rfs
		{
			get { return this._C_Code_Rfs; }
			set
			{
				if (_C_Code_Rfs != value)
				{
					_C_Code_Rfs = value;
					this._Modifier = true;
				}
			}
		}

		public string Code_Sous_Famille
		{
			get { return this._C_Code_Sous_Famille; }
			set
			{
				if (_C_Code_Sous_Famille != value)
				{
					_C_Code_Sous_Famille = value;
					this._Modifier = true;
				}
			}
		}

		public string Libelle
		{
			get { return this._C_Libelle; }
			set
			{
				// _C_Libelle starts as an empty string, so assigning "" to a fresh object is not a
				// change, but assigning null is.
				if (_C_Libelle != value)
				{
					_C_Libelle = value;
					this._Modifier = true;
				}
			}
		}

		public string No_Saison
		{
			get { return this._C_No_Saison; }
			set
			{
				if (_C_No_Saison != value)
				{
					_C_No_Saison = value;
					this._Modifier = true;
				}
			}
		}
	}
}	// namespace GestionBase.ClassWrite.StuctureTable
