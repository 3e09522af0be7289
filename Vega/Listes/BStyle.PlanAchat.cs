/*
 * A cell style component with colours, fonts, border sides and icon settings. It starts with a
 * white background, a black frame, control-text foreground and a highlight selection background.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Un style de cellule, choisi par l'Apparence de la cellule
    /// </summary>
    public partial class BStyle : Component
    {
        public Color BackColor { get; set; } = Color.White;
        public Color CadreColor { get; set; } = Color.Black;
        /// <summary>
        /// Left unset, this is AnchorStyles.None, so no side is drawn with a border by default.
        /// </summary>
        public AnchorStyles Bordure { get; set; }
        public bool EcritureStyleDefaut { get; set; } = true;
        public bool FixFont { get; set; }
        /// <summary>
        /// Font and SelectFont start null until a caller assigns them.
        /// </summary>
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = SystemColors.ControlText;
        public string IconPackImg { get; set; }
        public int IconSize { get; set; }
        public int ImageIndex { get; set; } = -1;
        public Color SelectBackColor { get; set; } = SystemColors.Highlight;
        public Font SelectFont { get; set; }
        public Color SelectForeColor { get; set; } = SystemColors.ControlText;
    }
}
