/*
 * Hosts an HistoLigne graph built over the control's Stat and draws it in the client area. Callers
 * wrap data changes in BeginGraph/EndGraph, and a nesting counter holds off painting until the
 * outermost EndGraph regenerates and repaints the graph. The context menu is rebuilt on every
 * popup from the current series. From it the user can toggle pie display or switch a series
 * between bars and line, and the series switch goes through the same regeneration path. Mouse
 * moves show the tooltip of the graph area under the cursor.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LoadResources;
using VReport.Graphs.ObjectGraphique;
using VReport.Graphs.TypeDonnees;

namespace GraphStat
{
    /// <summary>
    /// Le contrôle d'un graphique HistoLigne ; son menu passe en camembert et change le dessin des séries
    /// </summary>
    public partial class Statistique : UserControl
    {
        /// <summary>
        /// Nesting depth of BeginGraph calls; painting is skipped while it is above zero.
        /// </summary>
        private int _EnCours;
        private readonly ToolTip _Aide = new ToolTip();
        private string _TexteAide;

        public Stat Stat { get; } = new Stat();
        public AGraph Graph { get; }

        public Statistique()
        {
            DoubleBuffered = true;
            Graph = new HistoLigne(Parametre.CurrentUser.Params, Stat) { VisibleEchelle = true };
            Graph.GenerationGraph();
            ContextMenu = new ContextMenu();
            // Rebuilding the menu on each popup keeps its check marks and series list in step with
            // Stat.
            ContextMenu.Popup += (sender, e) => Menu();
        }

        /// <summary>
        /// Les données vont changer : rien ne se dessine jusqu'à EndGraph
        /// </summary>
        public void BeginGraph()
        {
            _EnCours++;
        }

        public void EndGraph()
        {
            // The guard keeps an unmatched EndGraph from going negative while still regenerating.
            // After two BeginGraph calls, only the second EndGraph redraws.
            if (_EnCours > 0)
                _EnCours--;
            if (_EnCours == 0)
            {
                Graph.GenerationGraph();
                Invalidate();
            }
        }

        private void Menu()
        {
            ContextMenu.MenuItems.Clear();
            // Toggling pie mode only repaints; it does not regenerate the graph.
            ContextMenu.MenuItems.Add(new MenuItem(LoadPack.Translate("Camembert"), (sender, e) => { Graph.Camembert = !Graph.Camembert; Invalidate(); }) { Checked = Graph.Camembert });
            foreach (Serie serie in Stat.Series)
            {
                Serie s = serie;
                ContextMenu.MenuItems.Add(new MenuItem(Stat.RetourneLegende(s.Name), new[]
                {
                    new MenuItem(LoadPack.Translate("Barres"), (sender, e) => Dessin(s, TypeGraphSerie.Bar)) { Checked = s.TypeGraph == TypeGraphSerie.Bar },
                    new MenuItem(LoadPack.Translate("Ligne"), (sender, e) => Dessin(s, TypeGraphSerie.Ligne)) { Checked = s.TypeGraph == TypeGraphSerie.Ligne }
                }));
            }
        }

        private void Dessin(Serie Serie, TypeGraphSerie Type)
        {
            Stat.SyncroBufferDeForme();
            // A representation with the series' name must exist, otherwise First throws.
            Stat._Representations.First(r => r.Name == Serie.Name).TypeGraph = Type;
            // With no pending BeginGraph, this regenerates and repaints the graph with the new
            // drawing type.
            EndGraph();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_EnCours == 0)
                Graph.OnPaint(Parametre.CurrentUser.Params, ClientRectangle, e.Graphics);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string texte = Graph.ListInfoToolTips.LastOrDefault(t => t.Rectangle.Contains(e.Location))?.Texte;
            // The tooltip is reset only when the text under the cursor changes. Outside every area
            // the text is null.
            if (texte != _TexteAide)
                _Aide.SetToolTip(this, _TexteAide = texte);
        }
    }
}
