using System.Collections.Generic;
using System.Linq;

namespace VReport.Graphs.TypeDonnees
{
    /// <summary>
    /// Un point d'une série : sa légende (l'abscisse) et sa valeur
    /// </summary>
    public partial class Donnee
    {
        public string Legende { get; set; }
        public decimal Valeur { get; set; }
    }
}
