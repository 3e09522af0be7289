/*
 * Holds a code row: a Code string and an integer type exposed as TTypeDeCode, with setters that
 * raise _Modifier only on a real change. Construction lets the base class load the row, then trims
 * the code.
 */
#define warning

using System;
using System.Data;
using TemplateObjet;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionBase;

namespace GestionBase.ClassWrite.StuctureTable
{
	[Obsolete]
	public abstract class ACode : TClassWrite
	{
		#region Internal

		internal string _I_No_Code = "";

		internal string _C_Code = "";
		internal int _C_Type = 0;

		#endregion Internal

		#region Protected

		protected
		ACode()
		{
		}

		#endregion Protected

		public string Code
		{
			get { return this._C_Code; }
			set
			{
				if (_C_Code != value)
				{
					_C_Code = value;
					this._Modifier = true;
				}
			}
		}

		public TTypeDeCode Type
		{
			// The stored int is cast straight to TTypeDeCode, so a number with no matching enum
			// member comes back unchanged.
			get { return (TTypeDeCode)this._C_Type; }
			set
			{
				if (_C_Type != (int)value)
				{
					_C_Type = (int)value;
					this._Modifier = true;
				}
			}
		}

		public override void Construction(IDataReader Reader, HashTableClone ListeChampRequete, System.Collections.Generic.List<GestionBase.ClassWrite.ITClassWrites> ListSDs)
		{
			base.Construction(Reader, ListeChampRequete, ListSDs);

			// Only loaded values are trimmed: "AB  " read in becomes "AB", while the Code setter
			// keeps spaces as given.
			this._C_Code = this._C_Code.Trim();
		}
	}

}	// namespace GestionBase.ClassWrite.StuctureTable
