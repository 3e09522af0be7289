/*
 * A combo box that, when owner-drawn, paints its items in two alternating background and text
 * colours. SelectToCorrect selects the whole text so it can be typed over.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Liste déroulante dont les lignes alternent deux couleurs
    /// </summary>
    public partial class VComboBox : ComboBox
    {
        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;

        /// <summary>
        /// Sélectionne tout le texte, pour le corriger
        /// </summary>
        public void SelectToCorrect()
        {
            Select(0, Text.Length);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Index is -1 when there is no item to draw, such as an empty box, so nothing is
            // painted.
            if (e.Index < 0)
                return;
            // A selected item uses the system highlight colours. Otherwise even rows (0, 2, …)
            // take the ligne1 colours and odd rows the ligne2 ones.
            bool selection = (e.State & DrawItemState.Selected) != 0;
            using (Brush fond = new SolidBrush(selection ? SystemColors.Highlight : e.Index % 2 == 0 ? BackColor_ligne1 : BackColor_ligne2))
                e.Graphics.FillRectangle(fond, e.Bounds);
            // GetItemText follows DisplayMember, and the text uses the font carried by the event.
            TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font, e.Bounds, selection ? SystemColors.HighlightText : e.Index % 2 == 0 ? ForeColor_ligne1 : ForeColor_ligne2, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        }
    }
}
