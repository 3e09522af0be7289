using System.Windows.Forms;

namespace VegaControl.Templates
{
    /// <summary>
    /// Un bouton d'un modèle (Fermer, Valider…) ; l'icône du paquet d'icônes n'est pas dessinée
    /// </summary>
    public partial class VButtonTemplate : Button
    {
        public VButtonTemplateType ButtonTemplate { get; set; }
        public int IconSize { get; set; }
        public string ImageFromIconPack { get; set; }
        public bool MultiLineLabel { get; set; }
    }
}
