namespace Listes
{
    /// <summary>
    /// Une case d'une ligne de grille
    /// </summary>
    public partial class BListViewSubItem
    {
        public string Text
        {
            get { return System.Convert.ToString(donnee); }
            set { donnee = value; }
        }
    }
}
