using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Une grille : ses colonnes et ses lignes, affichées en liste détaillée
    /// </summary>
    public partial class BListView : UserControl
    {
        protected readonly ListView Grille = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };

        public List<BColumnHeader> Columns { get; } = new List<BColumnHeader>();
        public List<BListViewItem> Items { get; } = new List<BListViewItem>();

        public Color BackColor_ligne1 { get; set; }
        public Color BackColor_ligne2 { get; set; }
        public Color ForeColor_ligne1 { get; set; }
        public Color ForeColor_ligne2 { get; set; }
        public Color ColorDisable { get; set; }
        public Color ColorFondTotal { get; set; }
        public Color ColorGrille { get; set; }
        public Color ColorPreSelectFond { get; set; }
        public Color ColorSelectContour { get; set; }
        public Color ColorSelectFond { get; set; }
        public Color ColorTotal { get; set; }
        public int TailleHeader { get; set; }
        public int Tailleligne { get; set; }
        public BColumnHeader TreeColumn { get; set; }

        /// <summary>
        /// Levé quand la sélection change
        /// </summary>
        public event EventHandler SelectedChanged;

        public BListView()
        {
            Controls.Add(Grille);
            Grille.SelectedIndexChanged += (sender, e) => SelectedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// La première ligne sélectionnée, -1 sans sélection
        /// </summary>
        public int Selected
        {
            get { return Grille.SelectedIndices.Count > 0 ? Grille.SelectedIndices[0] : -1; }
            set
            {
                foreach (ListViewItem item in Grille.Items)
                    item.Selected = item.Index == value;
            }
        }

        /// <summary>
        /// La référence de la ligne sélectionnée, null sans sélection
        /// </summary>
        public object ChampDeReference => Selected >= 0 ? Items[Selected].Reference : null;

        /// <summary>
        /// Affiche les colonnes et les lignes (couleurs des lignes en alternance)
        /// </summary>
        protected void Affiche()
        {
            Grille.BeginUpdate();
            Grille.Items.Clear();
            Grille.Columns.Clear();
            foreach (BColumnHeader colonne in Columns)
                Grille.Columns.Add(colonne.Text, colonne.Width);
            for (int i = 0; i < Items.Count; i++)
                Grille.Items.Add(new ListViewItem(Items[i].data.Select(d => d.Text).ToArray())
                {
                    Tag = Items[i].Reference,
                    BackColor = i % 2 == 0 ? BackColor_ligne1 : BackColor_ligne2,
                    ForeColor = i % 2 == 0 ? ForeColor_ligne1 : ForeColor_ligne2
                });
            Grille.EndUpdate();
        }
    }
}
