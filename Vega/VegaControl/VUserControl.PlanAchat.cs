using System;
using System.Windows.Forms;
using TemplateObjet;

namespace VegaControl
{
    /// <summary>
    /// Un contrôle Vega : UpdateIU applique les réglages d'affichage au chargement
    /// </summary>
    public partial class VUserControl : UserControl
    {
        public virtual void UpdateIU(UserConfort UserConfort)
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Parametre.Params.DesignMode)
                UpdateIU(new UserConfort());
        }
    }
}
