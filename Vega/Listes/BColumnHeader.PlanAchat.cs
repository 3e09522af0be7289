/*
 * Describes one BListView column: its title, width, fonts and colours, whether its cells can be
 * edited and with which editor, and how its values become aligned cell text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RepCommon;

namespace Listes
{
    /// <summary>
    /// Une colonne d'une BListView
    /// </summary>
    public partial class BColumnHeader : Component
    {
        public string Text { get; set; } = "";
        public int Width { get; set; } = 60;
        public ContentAlignment ColAlign { get; set; } = ContentAlignment.MiddleLeft;
        public Font ColFont { get; set; }
        public Color ColForeColor { get; set; } = Color.Black;
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = SystemColors.ControlText;
        public Font SFont { get; set; }
        public ColumnCasing FormatChamp { get; set; }
        public string IconPackImg { get; set; }
        public BListView ListView { get; set; }
        public Rectangle MargeColumn { get; set; }
        public string InfoToolTip { get; set; } = "";
        public int ImageIndex { get; set; } = -1;

        /// <summary>
        /// La colonne se saisit, avec l'éditeur ListView.ControlSaisies[TypeSaisie]
        /// </summary>
        public bool ColonneEdit { get; set; }
        public byte TypeSaisie { get; set; }

        /// <summary>
        /// Only the three right-hand alignments give Right, and only MiddleCenter gives centred
        /// text. Every other value, TopCenter included, is drawn left-aligned.
        /// </summary>
        internal TextFormatFlags Alignement => ColAlign == ContentAlignment.MiddleRight || ColAlign == ContentAlignment.TopRight || ColAlign == ContentAlignment.BottomRight
            ? TextFormatFlags.Right : ColAlign == ContentAlignment.MiddleCenter ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left;

        /// <summary>
        /// Le texte d'une valeur : un nombre au format de la colonne, le reste tel quel
        /// </summary>
        internal string Formate(object Valeur)
        {
            switch (Valeur)
            {
                case decimal _:
                case double _:
                case float _:
                    // Floating values get two decimals with the current culture's group
                    // separators, and the Euro casing adds " €". Under a US English culture,
                    // 1234.5 becomes "1,234.50 €".
                    return string.Format(FormatChamp == ColumnCasing.Euro ? "{0:n2} €" : "{0:n2}", Valeur);
                default:
                    // Integers, strings and other types go through Convert.ToString, which gives
                    // an empty string for null.
                    return Convert.ToString(Valeur);
            }
        }
    }
}
