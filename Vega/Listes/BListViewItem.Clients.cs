using System.Linq;

namespace Listes
{
    /// <summary>
    /// Une ligne d'une grille : ses cases et la référence de la ligne
    /// </summary>
    public partial class BListViewItem
    {
        public object Reference;
    }
}
