/*
 * Lists postal code and town rows from code_postal that start with the given values, and returns
 * the chosen pair through two public fields. After the form closes, the caller reads CPtoSend and
 * VilleToSend. These keep the input values unless a row was selected.
 */
using System;
using System.Windows.Forms;
using Listes;

namespace Clients
{
    public partial class VerifCodesPostaux : AvForm.VForm
    {
        public VerifCodesPostaux(string cp, string city)
        {
            InitializeComponent();
            CPtoSend = cp;
            city = city ?? "";
            VilleToSend = city;

            string where = "";
            // Both branches with a non-empty city build the same filter. With no code and no city,
            // where stays empty.
            if (cp != "")
            {
                if (city != "")
                    where = "code_poste LIKE '" + EscapeSql(cp) + "%' AND ville LIKE '" + EscapeSql(city.ToLower()) + "%' ";
                else
                    where = "code_poste LIKE '" + EscapeSql(cp) + "%' ";
            }
            else
            {
                if (city != "")
                    where = "code_poste LIKE '" + EscapeSql(cp) + "%' AND ville LIKE '" + EscapeSql(city.ToLower()) + "%' ";
            }

            browseCheckCP.SqlAddWhere = where;
        }
        public string CPtoSend = "";
        public string VilleToSend = "";

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void vButtonTemplateSelect_Click(object sender, EventArgs e)
        {
            // A Selected value below zero means no row is selected, so the fields keep their
            // constructor values.
            if (browseCheckCP.Selected >= 0)
            {
                CPtoSend = browseCheckCP.Items[browseCheckCP.Selected].data[0].Text;
                VilleToSend = TemplateObjet.API.FormatString.StylePrenom(browseCheckCP.Items[browseCheckCP.Selected].data[1].Text);
            }
            this.Close();
        }
    }
}
