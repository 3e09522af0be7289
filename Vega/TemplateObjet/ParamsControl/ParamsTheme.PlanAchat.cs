/*
 * Holds the theme colours and header font, and the twelve chart colours. Each property starts with
 * a fixed default that a caller may replace through its setter. ParamsValues creates one of each
 * for its Theme and Graphs properties.
 */
using System.Drawing;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Les couleurs et polices du thème de l'utilisateur
    /// </summary>
    public partial class ParamsTheme
    {
        public Color ParamsCouleurImportant3 { get; set; } = Color.RoyalBlue;
        public Color ParamsCouleurAlert1Html { get; set; } = Color.Red;
        public Color ParamsCouleurAlert3Html { get; set; } = Color.DarkOrange;
        public Color ParamsCouleurEcriture { get; set; } = Color.Black;
        /// <summary>
        /// Each ParamsTheme instance gets its own Font object, 8.25 points in the named family,
        /// rather than a shared one.
        /// </summary>
        public Font ParamsFontEntete { get; set; } = new Font("Microsoft Sans Serif", 8.25F);
    }

    /// <summary>
    /// Les douze couleurs des graphiques
    /// </summary>
    public partial class ParamsGraphs
    {
        /// <summary>
        /// Colors0 to Colors11 are separate properties, not an indexed list, so a caller picks a
        /// colour by its property name.
        /// </summary>
        public Color Colors0 { get; set; } = Color.SteelBlue;
        public Color Colors1 { get; set; } = Color.OrangeRed;
        public Color Colors2 { get; set; } = Color.SeaGreen;
        public Color Colors3 { get; set; } = Color.Goldenrod;
        public Color Colors4 { get; set; } = Color.MediumOrchid;
        public Color Colors5 { get; set; } = Color.Teal;
        public Color Colors6 { get; set; } = Color.Crimson;
        public Color Colors7 { get; set; } = Color.OliveDrab;
        public Color Colors8 { get; set; } = Color.SlateBlue;
        public Color Colors9 { get; set; } = Color.Chocolate;
        public Color Colors10 { get; set; } = Color.CadetBlue;
        public Color Colors11 { get; set; } = Color.DimGray;
    }
}
