using AvForm;
using Browse;

namespace Listes
{
    /// <summary>
    /// Fenêtre de gestion d'une table, ouverte par son nom de type pour choisir une fiche
    /// </summary>
    public partial class ManagingParent : VForm
    {
        /// <summary>
        /// Signature of OnSelect handlers; the chosen record travels in BrowseEventDataArgs.
        /// </summary>
        public delegate void SelectEventHandler(object source, BrowseEventDataArgs e);

        /// <summary>
        /// Levé quand l'utilisateur choisit une fiche
        /// </summary>
        public event SelectEventHandler OnSelect;

        /// <summary>
        /// Starts as an empty string, never null, so readers need no null check.
        /// </summary>
        public string AddConditionWhere { get; set; } = "";

        /// <summary>
        /// Also starts empty rather than null.
        /// </summary>
        public string SelectedReference { get; set; } = "";

        /// <summary>
        /// Le filtre du contrôle appelant, que la fenêtre de gestion applique à sa liste
        /// </summary>
        public virtual void Filtre(object Filtre)
        {
        }
    }
}
