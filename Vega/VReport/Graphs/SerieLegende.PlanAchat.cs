using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VReport.Graphs.TypeDonnees
{
    /// <summary>
    /// Une abscisse : la valeur de chaque série (null pour une série cachée), ses voisines
    /// </summary>
    public partial class SerieLegende
    {
        public string Legende { get; }
        public decimal[] Valeurs { get; }
        public Serie[] Series { get; }
        public SerieLegende SeriePrecedante { get; set; }
        public SerieLegende SerieSuivante { get; set; }

        public SerieLegende(string Legende, Serie[] Series)
        {
            this.Legende = Legende;
            this.Series = Series;
            Valeurs = new decimal[Series.Length];
        }
    }
}
