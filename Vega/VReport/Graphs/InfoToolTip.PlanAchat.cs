using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VReport.Graphs.TypeDonnees
{
    /// <summary>
    /// La zone d'un élément dessiné et son texte d'aide
    /// </summary>
    public partial class InfoToolTip
    {
        public Rectangle Rectangle { get; }
        public string Texte { get; }

        public InfoToolTip(Rectangle Rectangle, string Texte)
        {
            this.Rectangle = Rectangle;
            this.Texte = Texte;
        }
    }
}
