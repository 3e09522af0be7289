/*
 * A Windows Forms picture box that also holds an icon-pack image name.
 */
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VPictureBox : PictureBox
    {
        public string ImageFromIconPack { get; set; }
    }
}
