using System.Collections.Generic;

namespace Listes
{
    public partial class BListViewItemCollection : List<BListViewItem>
    {
    }
}
