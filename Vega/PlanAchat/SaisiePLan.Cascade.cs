/*
 * Cascades selection changes down the bRayon, bFamille and bRfs lists. A full-list choice clears
 * the next list's filter, a specific choice filters it on the chosen key, and an invalid choice
 * empties the lists below. Each branch reloads one list and returns.
 */
using System;
using AvForm;

namespace PlanAchat
{
    public partial class SaisiePLan : VForm
	{
		private void bRayon_EvChangeSelection(object sender, EventArgs e)
		{
			if (bRayon.SelectValide())
			{
				if (bRayon.TotalList)
				{
					// When bFamille is visible, only it is refiltered here and bRfs is left as is.
					if (bFamille.Visible)
					{
						bFamille.SqlAddWhere = "";
						bFamille.GeneListe();
						return;
					}
					if (bRfs.Visible)
					{
						bRfs.SqlAddWhere = "";
						bRfs.GeneListe();
						return;
					}
				}
				else
				{
					if (bFamille.Visible)
					{
						bFamille.Selected = -1;
						// The key is quoted with embedded quotes doubled, so O'B gives f.no_rayon
						// = 'O''B'.
						bFamille.SqlAddWhere = string.Format("f.no_rayon = '{0}'", EscapeSql(bRayon.ChampDeReference));
						bFamille.GeneListe();
						return;
					}
					if (bRfs.Visible)
					{
						bRfs.Selected = -1;
						bRfs.SqlAddWhere = string.Format("f.no_rayon = '{0}'", EscapeSql(bRayon.ChampDeReference));
						bRfs.GeneListe();
						return;
					}
				}
			}
			else
			{
				// Both lists are cleared whether or not they are visible.
				bFamille.ClearList();
				bRfs.ClearList();
			}
		}

		private void bFamille_EvChangeSelection(object sender, EventArgs e)
		{
			if (bFamille.SelectValide())
			{
				if (bFamille.TotalList)
				{
					if (bRfs.Visible)
					{
						bRfs.SqlAddWhere = "";
						bRfs.GeneListe();
						return;
					}
				}
				else
				{
					if (bRfs.Visible)
					{
						bRfs.Selected = -1;
						bRfs.SqlAddWhere = string.Format("f.no_famille = '{0}'", EscapeSql(bFamille.ChampDeReference));
						bRfs.GeneListe();
						return;
					}
				}
			}
			else
			{
				bRfs.ClearList();
			}
		}

		private static string EscapeSql(object value)
		{
			// The cast throws if the value is not a string. A null key returns null, which
			// string.Format renders as empty, giving = ''.
			string text = (string)value;
			return text == null ? null : text.Replace("'", "''");
		}

        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit dispose, but the base call always runs.
            if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
        }


    }
}
