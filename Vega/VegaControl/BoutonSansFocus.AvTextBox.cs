using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Un bouton qui ne prend pas le focus : la saisie reste dans le contrôle voisin
    /// </summary>
    public partial class BoutonSansFocus : Button
    {
        public BoutonSansFocus()
        {
            SetStyle(ControlStyles.Selectable, false);
        }

        public int IconSize { get; set; }

        /// <summary>
        /// Nom de l'icône du pack (null : aucune)
        /// </summary>
        public string ImageFromIconPack { get; set; }

        public bool MultiLineLabel { get; set; }
    }
}
