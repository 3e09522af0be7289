using System.Linq;

namespace Listes
{
    /// <summary>
    /// Une ligne d'une grille : ses cases et la référence de la ligne
    /// </summary>
    public partial class BListViewItem
    {
        public BListViewSubItem[] data;
        public object Reference;

        public BListViewItem(int NbCases)
        {
            data = Enumerable.Range(0, NbCases).Select(i => new BListViewSubItem()).ToArray();
        }
    }
}
