/*
 * Draws a grid by hand: a header row of column titles, then the rows of Items from the top row
 * _Haut down, clipped to the control height. Selection is one current line plus a multi-select
 * list that Ctrl+click toggles. Keys, the wheel and resizing move the top row so the choice stays
 * visible. A click on an editable column, or EditPremiereCase, places an AvRControl editor over
 * the cell. Enter or Tab validates it, writes its value into the row, raises ValideEdit and moves
 * to the next editable column. Escape, scrolling or a change of current line cancel the edit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Une grille dessinée : une ligne d'en-tête, puis les lignes de Items ; une cellule se saisit en place (SaisieBox)
    /// avec l'éditeur ControlSaisies[TypeSaisie de sa colonne]. Le style d'une cellule suit son Apparence :
    /// 0 normal, 1 (sous-)total, k &gt;= 2 StyleCase[k - 2].
    /// </summary>
    public partial class BListView : UserControl
    {
        public delegate void PEdit(object sender, EventArgsEdit e);

        /// <summary>
        /// Les apparences nommées des cellules
        /// </summary>
        public static class Styles_Item
        {
            /// <summary>
            /// Appearance 1 is drawn with the total colours in bold. Calcul and Total are StyleCase
            /// indexes shifted by two, so 3 uses StyleCase[1] and 4 uses StyleCase[2].
            /// </summary>
            public const int SousTotal = 1;
            public const int Calcul = 3;
            public const int Total = 4;
        }

        private BListViewItemCollection _Items = new BListViewItemCollection();
        /// <summary>
        /// Index of the current line, or -1 when there is none.
        /// </summary>
        private int _Selected = -1;
        /// <summary>
        /// Index of the first row drawn under the header; every cell position and all scrolling are
        /// relative to it.
        /// </summary>
        private int _Haut;
        /// <summary>
        /// Row and column of the cell being edited; both are -1 when no editor is shown.
        /// </summary>
        private int _EditLigne = -1;
        private int _EditColonne = -1;
        /// <summary>
        /// Rows drawn as selected. A plain selection leaves only the current line here, and
        /// Ctrl+click adds or removes other lines without changing Selected.
        /// </summary>
        private readonly List<int> _MultiSelect = new List<int>();

        public BListView()
        {
            DoubleBuffered = true;
            BackColor = SystemColors.Window;
            // The editor at index 0 is the plain text box. A TypeSaisie past the end of
            // ControlSaisies falls back to the last editor registered.
            ControlSaisies.Add(new AvRControl());
        }

        public List<BColumnHeader> Columns { get; } = new List<BColumnHeader>();
        public List<BStyle> StyleCase { get; } = new List<BStyle>();
        public List<AvRControl> ControlSaisies { get; } = new List<AvRControl>();
        public ImageList SmallImageList { get; set; }

        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;
        public Color ColorDisable { get; set; } = SystemColors.GrayText;
        public Color ColorFondTotal { get; set; } = SystemColors.Window;
        public Color ColorGrille { get; set; } = Color.LightGray;
        public Color ColorPreSelectFond { get; set; } = SystemColors.Window;
        public Color ColorSelectContour { get; set; } = SystemColors.Highlight;
        public Color ColorSelectFond { get; set; } = Color.FromArgb(189, 219, 248);
        public Color ColorTotal { get; set; } = SystemColors.WindowText;
        public bool FenetrePop { get; set; }
        public bool HeaderCliquable { get; set; } = true;
        public bool LigneColorFix { get; set; }
        public bool Metro { get; set; }
        public int TailleHeader { get; set; } = 20;
        public int Tailleligne { get; set; } = 18;
        public int TailleSupHeader { get; set; }
        public BColumnHeader TreeColumn { get; set; }

        /// <summary>
        /// La saisie en place est permise
        /// </summary>
        public bool SaisieBox { get; set; }

        /// <summary>
        /// Rien ne déborde : la grille n'a pas de barre de défilement horizontale
        /// </summary>
        public int HauteurScrollBarH => SystemInformation.HorizontalScrollBarHeight;

        public event EventHandler ChangeVisibleHScrollbar;

        /// <summary>
        /// Une cellule saisie est validée
        /// </summary>
        public event PEdit ValideEdit;

        /// <summary>
        /// Demande si une ligne se saisit (e.Valide)
        /// </summary>
        public event PEdit CanEditLine;

        public bool IsHScrollVisible()
        {
            return false;
        }

        public BListViewItemCollection Items
        {
            get { return _Items; }
            set
            {
                // Replacing the rows drops any edit, and a null value becomes an empty collection.
                // Selection indexes that no longer fall inside the new rows are cleared.
                AnnuleSaisie();
                _Items = value ?? new BListViewItemCollection();
                if (_Selected >= _Items.Count)
                    _Selected = -1;
                _MultiSelect.RemoveAll(i => i >= _Items.Count);
                Invalidate();
            }
        }

        /// <summary>
        /// La ligne choisie, -1 sans choix
        /// </summary>
        public int Selected
        {
            get { return _Selected; }
            set
            {
                // Out-of-range values, such as -5 or Count, become -1.
                if (value < -1 || value >= _Items.Count)
                    value = -1;
                // Re-choosing the current line does nothing unless several lines are selected. In
                // that case it collapses the multi-selection to that one line.
                if (value == _Selected && _MultiSelect.Count <= 1)
                    return;
                OnAvantChangeSelection();
                ForceSelection(value);
            }
        }

        public bool SelectValide()
        {
            return _Selected >= 0 && _Selected < _Items.Count;
        }

        /// <summary>
        /// La clé de la ligne choisie : sa cellule qui suit les colonnes
        /// </summary>
        public object ChampDeReference => !SelectValide() ? null : _Items[_Selected].Reference ?? (_Items[_Selected].data.Length > Columns.Count ? _Items[_Selected].data[Columns.Count].donnee : null);

        /// <summary>
        /// Les lignes choisies (Ctrl + clic en ajoute)
        /// </summary>
        public List<int> GetMultiSelect()
        {
            // Returns a copy, so callers cannot change the selection through it.
            return new List<int>(_MultiSelect);
        }

        /// <summary>
        /// Choisit une ligne et le fait savoir, même si elle l'était déjà
        /// </summary>
        protected void ForceSelection(int Index)
        {
            AnnuleSaisie();
            _Selected = Index >= 0 && Index < _Items.Count ? Index : -1;
            _MultiSelect.Clear();
            if (_Selected >= 0)
                _MultiSelect.Add(_Selected);
            // Counts the rows that fit below the header, at least one. With Height 200,
            // TailleHeader 20 and Tailleligne 18, this is 10.
            int visibles = Math.Max(1, (Height - TailleHeader) / Tailleligne);
            // A line outside the visible window becomes the bottom row: selecting 25 with 10
            // visible rows sets _Haut to 16.
            if (_Selected >= 0 && (_Selected < _Haut || _Selected >= _Haut + visibles))
                _Haut = Math.Max(0, _Selected - visibles + 1);
            Invalidate();
            OnChangeSelection();
        }

        protected virtual void OnAvantChangeSelection()
        {
        }

        /// <summary>
        /// Levé quand la ligne choisie change
        /// </summary>
        public event EventHandler SelectedChanged;

        protected virtual void OnChangeSelection()
        {
            SelectedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Redessine la grille après un changement de ses colonnes ou de ses lignes
        /// </summary>
        protected void Affiche()
        {
            Invalidate();
        }

        protected virtual void OnClicEntete()
        {
        }

        /// <summary>
        /// Les lignes s'affichent en grisé
        /// </summary>
        protected virtual bool Grise => false;

        /// <summary>
        /// Saisit la première cellule saisissable de la ligne choisie
        /// </summary>
        public void EditPremiereCase()
        {
            if (!SaisieBox || !SelectValide())
                return;
            int colonne = Columns.FindIndex(c => c.ColonneEdit);
            if (colonne >= 0)
                Edite(_Selected, colonne);
        }

        /// <summary>
        /// Abandonne la saisie en cours
        /// </summary>
        public void AnnuleSaisie()
        {
            // The editor's text is discarded; nothing is written to the row.
            if (_EditLigne < 0)
                return;
            // Every editor is hidden, not just the active one, since any of them may have been
            // placed on a cell.
            _EditLigne = _EditColonne = -1;
            foreach (AvRControl editeur in ControlSaisies)
                editeur.Visible = false;
        }

        private Rectangle Cellule(int Ligne, int Colonne)
        {
            // The left edge is the sum of the previous column widths, and the top is measured from
            // _Haut. With widths 60 and 80 and _Haut 3, row 5 column 1 gives x 60 and y 20 + 2 ×
            // 18 = 56.
            int x = 0;
            for (int c = 0; c < Colonne; c++)
                x += Columns[c].Width;
            return new Rectangle(x, TailleHeader + (Ligne - _Haut) * Tailleligne, Columns[Colonne].Width, Tailleligne);
        }

        private void Edite(int Ligne, int Colonne)
        {
            // CanEditLine handlers can refuse the cell by setting Valide to false, and the current
            // edit is then left as it is.
            EventArgsEdit question = new EventArgsEdit(Ligne, Colonne) { Valide = true };
            CanEditLine?.Invoke(this, question);
            if (!question.Valide)
                return;
            AnnuleSaisie();
            // The editor is chosen by the column's TypeSaisie, clamped to the last available
            // editor.
            AvRControl editeur = ControlSaisies[Math.Min(Columns[Colonne].TypeSaisie, ControlSaisies.Count - 1)];
            // An editor is parented and wired only once, so its KeyDown handler is never attached
            // twice.
            if (editeur.Parent != this)
            {
                Controls.Add(editeur);
                editeur.KeyDown += Editeur_KeyDown;
            }
            _EditLigne = Ligne;
            _EditColonne = Colonne;
            // The editor starts from the cell's current value as text and is placed exactly over
            // the cell.
            editeur.Text = Convert.ToString(_Items[Ligne].data[Colonne].donnee);
            editeur.Bounds = Cellule(Ligne, Colonne);
            editeur.Visible = true;
            editeur.Focus();
            editeur.SelectAll();
        }

        private void Editeur_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                AnnuleSaisie();
            else if ((e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab) && _EditLigne >= 0)
            {
                // Marked handled so Enter and Tab do not reach the form or move focus.
                e.Handled = true;
                AvRControl editeur = (AvRControl)sender;
                // The position is saved first because the following Edite or AnnuleSaisie resets
                // the edit fields.
                int ligne = _EditLigne, colonne = _EditColonne;
                // A failed validation keeps the editor open on the same cell with its text.
                if (!editeur.OnValidating())
                    return;
                // The editor's Donnee, converted when the editor is numeric, replaces the cell
                // value before ValideEdit is raised.
                _Items[ligne].data[colonne].donnee = editeur.Donnee;
                ValideEdit?.Invoke(this, new EventArgsEdit(ligne, colonne));
                // Only columns to the right are searched; after the last editable one, the edit
                // ends.
                int suivante = Columns.FindIndex(colonne + 1, c => c.ColonneEdit);
                if (suivante >= 0)
                    Edite(ligne, suivante);
                else
                    AnnuleSaisie();
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            // Clicks on the header row never change the selection.
            if (e.Y < TailleHeader)
            {
                if (HeaderCliquable)
                    OnClicEntete();
                return;
            }
            // Finds the row under the cursor. With _Haut 4, TailleHeader 20 and Tailleligne 18, a
            // click at y 60 hits row 4 + 40 / 18 = 6.
            int ligne = _Haut + (e.Y - TailleHeader) / Tailleligne;
            if (ligne >= _Items.Count)
                return;
            // Ctrl+click toggles a line in the multi-selection only when there is already a
            // current line and the clicked line differs from it.
            if ((ModifierKeys & Keys.Control) != 0 && _Selected >= 0 && ligne != _Selected)
            {
                OnAvantChangeSelection();
                if (!_MultiSelect.Remove(ligne))
                    _MultiSelect.Add(ligne);
                Invalidate();
                OnChangeSelection();
                return;
            }
            // Selects the clicked line under the rules of Selected; the loop below may then open
            // an editor on the clicked cell.
            Selected = ligne;
            int x = 0;
            // x is the left edge of column c. An edit starts only when SaisieBox is set and the
            // click falls inside an editable column.
            for (int c = 0; c < Columns.Count; x += Columns[c].Width, c++)
                if (SaisieBox && e.X >= x && e.X < x + Columns[c].Width && Columns[c].ColonneEdit)
                    Edite(ligne, c);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel event scrolls one row against the wheel direction, kept between 0 and the
            // last row; an empty grid stays at 0.
            _Haut = Math.Max(0, Math.Min(_Items.Count - 1, _Haut - Math.Sign(e.Delta)));
            AnnuleSaisie();
            Invalidate();
        }

        /// <summary>
        /// Une ligne choisie avant que la grille ait sa taille : la ligne du haut se recalcule pour remplir la grille
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int visibles = Math.Max(1, (Height - TailleHeader) / Tailleligne);
            // Pulls the top row back so the grid stays filled: with 30 rows, 10 visible and _Haut
            // 25, it becomes 20.
            _Haut = Math.Max(0, Math.Min(_Haut, _Items.Count - visibles));
            // A current line below the window is then brought to the bottom row.
            if (_Selected >= _Haut + visibles)
                _Haut = _Selected - visibles + 1;
            Invalidate();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Declaring the arrows as input keys lets Up and Down reach OnKeyDown instead of
            // moving focus.
            return keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The arrows move the current line one step and stop at the first and last rows. With
            // no current line, Down selects row 0.
            if (e.KeyCode == Keys.Down && _Selected + 1 < _Items.Count)
                Selected = _Selected + 1;
            else if (e.KeyCode == Keys.Up && _Selected > 0)
                Selected = _Selected - 1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            using (Pen grille = new Pen(ColorGrille))
            {
                int x = 0;
                foreach (BColumnHeader colonne in Columns)
                {
                    Rectangle entete = new Rectangle(x, 0, colonne.Width, TailleHeader);
                    g.FillRectangle(SystemBrushes.Control, entete);
                    g.DrawRectangle(grille, entete);
                    TextRenderer.DrawText(g, colonne.Text, colonne.Font ?? Font, entete, colonne.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                    x += colonne.Width;
                }
                // Rows are drawn until one would start below the control.
                for (int l = _Haut; l < _Items.Count && TailleHeader + (l - _Haut) * Tailleligne < Height; l++)
                {
                    bool choisie = _MultiSelect.Contains(l);
                    // Cells are drawn only for columns that both exist and have data, so a short
                    // row leaves the rest blank.
                    for (int c = 0; c < Columns.Count && c < _Items[l].data.Length; c++)
                        DessineCellule(g, grille, l, c, choisie);
                }
            }
        }

        private void DessineCellule(Graphics g, Pen Grille, int Ligne, int Colonne, bool Choisie)
        {
            BListViewSubItem cellule = _Items[Ligne].data[Colonne];
            Rectangle r = Cellule(Ligne, Colonne);
            // Even and odd rows alternate the two background and text colours, and Grise replaces
            // the text colour with ColorDisable.
            Color fond = Ligne % 2 == 0 ? BackColor_ligne1 : BackColor_ligne2;
            Color texte = Grise ? ColorDisable : Ligne % 2 == 0 ? ForeColor_ligne1 : ForeColor_ligne2;
            Font police = Columns[Colonne].ColFont ?? Font;
            // Appearance k >= 2 uses StyleCase[k - 2] when that style exists; otherwise the cell
            // keeps the row defaults.
            BStyle style = cellule.Apparence >= 2 && cellule.Apparence - 2 < StyleCase.Count ? StyleCase[cellule.Apparence - 2] : null;
            // Sub-total cells take the total colours and a bold version of the font, ignoring
            // StyleCase.
            if (cellule.Apparence == Styles_Item.SousTotal)
            {
                fond = ColorFondTotal;
                texte = ColorTotal;
                police = new Font(police, FontStyle.Bold);
            }
            else if (style != null)
            {
                fond = style.BackColor;
                texte = Grise ? ColorDisable : style.ForeColor;
                police = style.Font ?? police;
            }
            // Selection overrides only the background; the text colour and font stay those of the
            // cell's style.
            if (Choisie)
                fond = ColorSelectFond;
            using (Brush pinceau = new SolidBrush(fond))
                g.FillRectangle(pinceau, r);
            g.DrawRectangle(Grille, r);
            // A style with a bottom border adds a line in its CadreColor along the cell's last
            // pixel row.
            if (style != null && style.Bordure.HasFlag(AnchorStyles.Bottom))
                using (Pen cadre = new Pen(style.CadreColor))
                    g.DrawLine(cadre, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
            // The style's image is drawn only in the first column, as a square the height of the
            // row, and the text area then starts after it.
            if (style != null && Colonne == 0 && style.ImageIndex >= 0 && SmallImageList != null && style.ImageIndex < SmallImageList.Images.Count)
            {
                g.DrawImage(SmallImageList.Images[style.ImageIndex], r.X + 1, r.Y + 1, r.Height - 2, r.Height - 2);
                r = new Rectangle(r.X + r.Height, r.Y, r.Width - r.Height, r.Height);
            }
            // The column formats the text, with two decimals for floating values, and cuts it with
            // an ellipsis when it is too long.
            TextRenderer.DrawText(g, Columns[Colonne].Formate(cellule.donnee), police, r, texte, Columns[Colonne].Alignement | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
