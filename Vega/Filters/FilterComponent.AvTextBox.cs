using System.ComponentModel;

namespace Filters
{
    /// <summary>
    /// Un jeu de filtres analytiques, donné à la fenêtre de sélection
    /// </summary>
    public partial class FilterComponent : Component
    {
    }
}
