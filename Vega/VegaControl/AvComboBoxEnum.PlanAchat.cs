/*
 * A combo box filled with the values of an enum type named by a string, and drawn with alternating
 * row colours when owner-drawn. Setting Enumeration resolves the type from the text before the
 * first comma, replaces the items with that type's values, and selects the first one when there
 * are any.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Une liste déroulante des valeurs d'une énumération (Enumeration : "Espace.Type, Assemblage") ; SelectedItem est la valeur choisie
    /// </summary>
    public partial class AvComboBoxEnum : ComboBox
    {
        private string _Enumeration = "";

        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;

        public string Enumeration
        {
            get { return _Enumeration; }
            set
            {
                _Enumeration = value;
                Items.Clear();
                // Only the text before the first comma reaches Type.GetType, so "Espace.Type,
                // Assemblage" looks up "Espace.Type". With throwOnError true, a name that is not
                // found throws, and a null value throws on Split.
                foreach (object valeur in Enum.GetValues(Type.GetType(value.Split(',')[0].Trim(), true)))
                    Items.Add(valeur);
                if (Items.Count > 0)
                    SelectedIndex = 0;
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Index is -1 when there is no item to draw, so nothing is painted.
            if (e.Index < 0)
                return;
            bool pair = e.Index % 2 == 0;
            bool choisi = (e.State & DrawItemState.Selected) != 0;
            using (Brush fond = new SolidBrush(choisi ? SystemColors.Highlight : pair ? BackColor_ligne1 : BackColor_ligne2))
                e.Graphics.FillRectangle(fond, e.Bounds);
            // Unlike VComboBox, the text comes from the item's ToString and uses the control's
            // Font.
            TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), Font, e.Bounds, choisi ? SystemColors.HighlightText : pair ? ForeColor_ligne1 : ForeColor_ligne2, TextFormatFlags.VerticalCenter);
        }
    }
}
