using System.Collections.Generic;
using System.Linq;

namespace VReport.Graphs.TypeDonnees
{
    /// <summary>
    /// Une série nommée de points ; Couleur est son rang dans sa Stat
    /// </summary>
    public partial class Serie : List<Donnee>
    {
        private TypeGraphSerie _TypeGraph;

        public string Name { get; }
        public string FormatText { get; }
        public int Couleur { get; internal set; }
        public bool Visible { get; set; } = true;
        internal Stat Stat;

        public Serie(string Name, string FormatText, TypeGraphSerie TypeGraph)
        {
            this.Name = Name;
            this.FormatText = FormatText;
            _TypeGraph = TypeGraph;
        }

        /// <summary>
        /// Le dessin de la série : celui de sa représentation s'il y en a une
        /// </summary>
        public TypeGraphSerie TypeGraph
        {
            get { return Stat?._Representations.FirstOrDefault(r => r.Name == Name)?.TypeGraph ?? _TypeGraph; }
            set { _TypeGraph = value; }
        }

        public void Add(string Legende, decimal Valeur)
        {
            Add(new Donnee { Legende = Legende, Valeur = Valeur });
        }

        public decimal Total()
        {
            return this.Sum(d => d.Valeur);
        }

        public void SortByValue()
        {
            Sort((a, b) => a.Valeur.CompareTo(b.Valeur));
        }
    }
}
