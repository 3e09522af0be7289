using System.Drawing;

namespace Listes
{
    /// <summary>
    /// Une colonne d'une grille
    /// </summary>
    public partial class BColumnHeader
    {
        public string Text { get; set; } = "";
        public int Width { get; set; } = 100;
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public Font ColFont { get; set; }
        public Color ColForeColor { get; set; }
        public string IconPackImg { get; set; }
        public Rectangle MargeColumn { get; set; }
        public BListView ListView { get; set; }
    }
}
