using System.Collections.Generic;
using System.Drawing;
using TemplateObjet.ParamsControl;
using VReport.Graphs.TypeDonnees;

namespace VReport.Graphs.ObjectGraphique
{
    /// <summary>
    /// Le dessin d'un graphique sur les données d'une Stat ; l'hôte appelle GenerationGraph après chaque changement des données, puis OnPaint
    /// </summary>
    public abstract partial class AGraph
    {
        protected Stat _Stat;

        protected AGraph(Stat Stat)
        {
            _Stat = Stat;
        }

        public abstract int Degres { get; set; }
        public abstract bool Camembert { get; set; }
        public abstract bool VisibleEchelle { get; set; }
        public abstract bool VisibleLegende { get; set; }
        public abstract List<InfoToolTip> ListInfoToolTips { get; }
        public abstract void AffectColor(IParamsValues UserParams);
        public abstract void OnPaint(IParamsValues UserParams, Rectangle Rectangle, Graphics Graphics);
        public abstract void GenerationGraph();
        public abstract Size MinRegion();
        public abstract string SaveXML();
        public abstract void LoadXML(string XML);
    }
}
