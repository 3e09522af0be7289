using System.Windows.Forms;

namespace VegaControl
{
    public partial class VGroupBox : GroupBox
    {
    }
}
