/*
 * A CheckBox with one extra property, the name of its icon-pack image.
 */
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VCheckBox : CheckBox
    {
        public string ImageFromIconPack { get; set; }
    }
}
