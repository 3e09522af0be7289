/*
 * A grid row gets one new, empty cell object for each requested column, so no slot of data starts
 * null.
 */
namespace Listes
{
    /// <summary>
    /// Une ligne : ses cellules
    /// </summary>
    public partial class BListViewItem
    {
        public BListViewSubItem[] data;

        public BListViewItem(int NbCellules)
        {
            data = new BListViewSubItem[NbCellules];
            for (int i = 0; i < NbCellules; i++)
                data[i] = new BListViewSubItem();
        }
    }
}
