/*
 * A SplitContainer that stores two boolean flags, Action and SavOrientation.
 */
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VSplitContainer : SplitContainer
    {
        public bool Action { get; set; }
        public bool SavOrientation { get; set; }
    }
}
