using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Un contrôle utilisateur Vega
    /// </summary>
    public partial class VUserControl : UserControl
    {
    }
}
