/*
 * A NumericUpDown whose decimal Value can also be read and written as a double or an int. The
 * selection properties are plain stored values.
 */
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VNumericUpDown : NumericUpDown
    {
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        public double ValueDouble
        {
            get { return (double)Value; }
            set { Value = (decimal)value; }
        }

        public int ValueInt
        {
            // The cast truncates toward zero, so 2.7 reads as 2.
            get { return (int)Value; }
            set { Value = value; }
        }
    }
}
