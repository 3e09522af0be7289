/*
 * Lists sales that carry a non-empty signature, newest first, with their payments joined into one
 * column. On load, a first query reads the sales into two parallel lists. A second query reads the
 * payments of the same signed sales and attaches each one to its sale by number. The second
 * delegate passed to SGBDM.Action then fills the ListView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using Parametre;
using RepCommon;

namespace Ventes
{
    /// <summary>
    /// La liste des ventes signées (NF525) et de leurs règlements
    /// </summary>
    public partial class ListeVentesNF525
    {
        private readonly ListView _Liste = new ListView { Name = "vLVentes", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public ListeVentesNF525()
        {
            Text = LoadPack.Translate("Ventes NF525");
            Width = 900;
            Height = 500;
            foreach (string colonne in new[] { "Ticket", "Date", "Magasin", "Caisse", "Total TTC", "Règlements", "Signature" })
                _Liste.Columns.Add(LoadPack.Translate(colonne), 120);
            Controls.Add(_Liste);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // lignes and ventes stay index-aligned: entry i in each describes the same sale, and
            // the fill loop relies on this.
            List<_Ligne> lignes = new List<_Ligne>();
            List<string[]> ventes = new List<string[]>();
            SGBDM.Action(this, ctx =>
            {
                // Shared filter, reused as a subquery so that the payment query selects the same
                // signed sales.
                const string signees = "FROM ligvte AS l LEFT JOIN magasin AS m USING(no_magasin) WHERE COALESCE(l.signature, '') <> ''";
                ctx.SQLReader("SELECT l.no_ligvte, l.date_vte, m.code_magasin, l.caisse, l.total_ttc, l.signature " + signees + " ORDER BY l.date_vte DESC, l.no_ligvte DESC", r =>
                {
                    lignes.Add(new _Ligne { No_LigVte = r.DataReader.GetString(0) });
                    // Column 5, the payments, is left empty here and filled once the payments are
                    // known.
                    ventes.Add(new[] { ProcedureFormatage.PFormatNF525DocumentTicket(CurrentUser.Params, null, r.DataReader.GetInt64(0)), r.DataReader.IsDBNull(1) ? "" : r.DataReader.GetDateTime(1).ToString("g"),
                        r.DataReader.GetString(2), r.DataReader.GetString(3), r.DataReader.GetDecimal(4).ToString("n2"), "", r.DataReader.GetString(5) });
                });
                // ToDictionary throws if two sales share the same number.
                Dictionary<string, _Ligne> parNumero = lignes.ToDictionary(l => l.No_LigVte);
                // Payments are read in no_regvte order, so each sale's list keeps that order.
                ctx.SQLReader("SELECT g.no_ligvte, g.type, g.rg FROM regvte AS g JOIN (SELECT l.no_ligvte " + signees + ") AS s USING(no_ligvte) ORDER BY g.no_regvte",
                    r => parNumero[r.DataReader.GetString(0)].Regs.Add(new _Reg { Type = r.DataReader.GetString(1), Rg = r.DataReader.GetDecimal(2) }));
            }, traitment =>
            {
                // Redrawing is suspended while the rows are added.
                _Liste.BeginUpdate();
                for (int i = 0; i < ventes.Count; i++)
                {
                    // Example: payments (CB, 12.5) and (ESP, 3) become "CB 12.50 ; ESP 3.00", with
                    // the n2 format in the current culture.
                    ventes[i][5] = string.Join(" ; ", lignes[i].Regs.Select(g => g.Type + " " + g.Rg.ToString("n2")));
                    // The row's Tag keeps the sale number.
                    _Liste.Items.Add(new ListViewItem(ventes[i]) { Tag = lignes[i].No_LigVte });
                }
                _Liste.EndUpdate();
            }, null, LoadPack.Translate("Ventes NF525"));
        }
    }
}
