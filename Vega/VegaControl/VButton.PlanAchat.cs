using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Un bouton Vega (l'icône du paquet d'icônes est un blanc ici)
    /// </summary>
    public partial class VButton : Button
    {
        public int IconSize { get; set; } = 32;
        public string ImageFromIconPack { get; set; }
        public bool MultiLineLabel { get; set; }
    }
}
