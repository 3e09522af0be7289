namespace Browse
{
    /// <summary>
    /// Les en-têtes de colonnes d'une grille
    /// </summary>
    public partial class BrowseColumnHeaderCollection
    {
        /// <summary>
        /// The owner argument is accepted but not stored by this constructor.
        /// </summary>
        public BrowseColumnHeaderCollection(object Owner)
        {
        }
    }
}
