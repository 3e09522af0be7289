/*
 * Paints a horizontal line two pixels high across the full width at mid-height, shaded from
 * ColorStart on the left to ColorEnd on the right.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Un trait de séparation, en dégradé de ColorStart à ColorEnd
    /// </summary>
    public partial class VSeparator : Control
    {
        public Color ColorStart { get; set; } = SystemColors.ControlDark;
        public Color ColorEnd { get; set; } = SystemColors.Control;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The gradient brush cannot be built on an empty rectangle, so nothing is drawn when
            // the width is zero.
            if (Width > 0)
                using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, Width, 2), ColorStart, ColorEnd, 0f))
                    e.Graphics.FillRectangle(brush, 0, Height / 2, Width, 2);
        }
    }
}
