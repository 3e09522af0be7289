using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VReport.Graphs.TypeDonnees
{
    /// <summary>
    /// Le dessin choisi pour une série, gardé en XML avec le graphique
    /// </summary>
    public partial class Representation
    {
        public string Name { get; set; }
        public TypeGraphSerie TypeGraph { get; set; }
    }
}
