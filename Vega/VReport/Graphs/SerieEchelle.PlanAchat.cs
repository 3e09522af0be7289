using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VReport.Graphs.TypeDonnees
{
    /// <summary>
    /// Une échelle des ordonnées, de Min (&lt;= 0) à Max (&gt;= 0) ; P100Plus est la part au-dessus de zéro
    /// </summary>
    public partial class SerieEchelle
    {
        public string Name { get; }
        public string Format { get; }
        public decimal Max { get; private set; }
        public decimal Min { get; private set; }
        public decimal Delta => Max - Min;
        public decimal P100Plus => Delta == 0 ? 1 : Max / Delta;

        public SerieEchelle(string Name, string Format)
        {
            this.Name = Name;
            this.Format = Format;
        }

        internal void Etend(decimal Valeur)
        {
            Max = Math.Max(Max, Valeur);
            Min = Math.Min(Min, Valeur);
        }
    }
}
