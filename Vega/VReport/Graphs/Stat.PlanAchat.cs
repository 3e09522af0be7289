using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VReport.Graphs.TypeDonnees
{
    /// <summary>
    /// Les données d'un graphique : des séries, chacune rangée sous une échelle (Add(échelle, série))
    /// </summary>
    public partial class Stat
    {
        private readonly List<Serie> _Series = new List<Serie>();

        /// <summary>
        /// Les dessins choisis par l'utilisateur pour les séries (par nom)
        /// </summary>
        public List<Representation> _Representations = new List<Representation>();

        public Dictionary<Serie, string> SeriesEchelles { get; } = new Dictionary<Serie, string>();

        public IEnumerable<Serie> Series => _Series;
        public int NbSerie => _Series.Count;
        public int NbVisible => _Series.Count(s => s.Visible);

        /// <summary>
        /// Le nombre de barres côte à côte par abscisse (au moins une)
        /// </summary>
        public int NbCoteACote => Math.Max(1, _Series.Count(s => s.Visible && s.TypeGraph == TypeGraphSerie.Bar));

        public void Clear()
        {
            _Series.Clear();
            SeriesEchelles.Clear();
        }

        public void Add(string Echelle, Serie Serie)
        {
            Serie.Couleur = _Series.Count;
            Serie.Stat = this;
            _Series.Add(Serie);
            SeriesEchelles[Serie] = Echelle;
        }

        /// <summary>
        /// Les abscisses, dans l'ordre où elles paraissent, avec la valeur de chaque série (par rang de série)
        /// </summary>
        public List<SerieLegende> ReturneSeriesLegende()
        {
            List<SerieLegende> legendes = new List<SerieLegende>();
            for (int i = 0; i < _Series.Count; i++)
                foreach (Donnee donnee in _Series[i])
                {
                    SerieLegende legende = legendes.FirstOrDefault(l => l.Legende == donnee.Legende);
                    if (legende == null)
                        legendes.Add(legende = new SerieLegende(donnee.Legende, _Series.Select(s => s.Visible ? s : null).ToArray()));
                    legende.Valeurs[i] += donnee.Valeur;
                }
            return legendes;
        }

        /// <summary>
        /// Les échelles des séries visibles, par nom
        /// </summary>
        public Dictionary<string, SerieEchelle> ReturnSeriesEchelle()
        {
            Dictionary<string, SerieEchelle> echelles = new Dictionary<string, SerieEchelle>();
            foreach (Serie serie in _Series.Where(s => s.Visible))
            {
                string nom = SeriesEchelles[serie];
                if (!echelles.TryGetValue(nom, out SerieEchelle echelle))
                    echelles[nom] = echelle = new SerieEchelle(nom, serie.FormatText);
                foreach (Donnee donnee in serie)
                    echelle.Etend(donnee.Valeur);
            }
            return echelles;
        }

        /// <summary>
        /// Range dans _Representations le dessin actuel de chaque série
        /// </summary>
        public void SyncroBufferDeForme()
        {
            foreach (Serie serie in _Series)
            {
                Representation representation = _Representations.FirstOrDefault(r => r.Name == serie.Name);
                if (representation == null)
                    _Representations.Add(representation = new Representation { Name = serie.Name });
                representation.TypeGraph = serie.TypeGraph;
            }
        }

        /// <summary>
        /// Le texte affiché d'un nom : sa première ligne
        /// </summary>
        public static string RetourneLegende(string Nom)
        {
            return (Nom ?? "").Split('\n')[0];
        }

        /// <summary>
        /// La teinte de la couleur à la luminosité Luminosite (en %), la saturation changée de Saturation (en %)
        /// </summary>
        public static Color HLS_Transform(Color Couleur, int Luminosite, int Saturation)
        {
            double h = Couleur.GetHue() / 360.0, s = Math.Max(0, Math.Min(1, Couleur.GetSaturation() + Saturation / 100.0)), l = Luminosite / 100.0;
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
            Func<double, int> composante = t =>
            {
                t = t < 0 ? t + 1 : t > 1 ? t - 1 : t;
                double v = t < 1 / 6.0 ? p + (q - p) * 6 * t : t < 0.5 ? q : t < 2 / 3.0 ? p + (q - p) * (2 / 3.0 - t) * 6 : p;
                return (int)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
            };
            return Color.FromArgb(Couleur.A, composante(h + 1 / 3.0), composante(h), composante(h - 1 / 3.0));
        }
    }
}
