using System.Windows.Forms;

namespace AvForm
{
    public partial class VForm
    {
        protected ToolTip vToolTip = new ToolTip();
    }
}
