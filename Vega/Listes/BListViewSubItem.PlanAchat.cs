namespace Listes
{
    /// <summary>
    /// Une cellule : sa valeur et son apparence
    /// </summary>
    public partial class BListViewSubItem
    {
        public object donnee;
        public int Apparence;
    }
}
