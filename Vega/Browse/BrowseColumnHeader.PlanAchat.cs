using Listes;

namespace Browse
{
    /// <summary>
    /// Une colonne de liste SQL : son expression SQL
    /// </summary>
    public partial class BrowseColumnHeader : BColumnHeader
    {
        public string ChampSQL { get; set; } = "";
    }
}
