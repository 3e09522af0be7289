using Listes;

namespace Browse
{
    /// <summary>
    /// Une colonne de Browse : l'expression SQL qu'elle montre
    /// </summary>
    public partial class BrowseColumnHeader : BColumnHeader
    {
        public string ChampSQL { get; set; } = "";
        public int PosIndex { get; set; }
    }
}
