using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Un bouton qui ne prend pas le focus : celui de la liste reste où il est
    /// </summary>
    public partial class BoutonSansFocus : VButton
    {
        public BoutonSansFocus()
        {
            SetStyle(ControlStyles.Selectable, false);
        }
    }
}
