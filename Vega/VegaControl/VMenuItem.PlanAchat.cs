/*
 * A MenuItem built from its caption text, adding nothing else.
 */
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VMenuItem : MenuItem
    {
        public VMenuItem(string Text) : base(Text)
        {
        }
    }
}
