using System.ComponentModel;

namespace ExtractionWindow
{
    /// <summary>
    /// Ajoute à une requête le filtre analytique actif de l'utilisateur
    /// </summary>
    public partial class FrontEndFilterComponent : Component
    {
        public FrontEndFilterComponent()
        {
        }

        /// <summary>
        /// La condition à ajouter à la dernière requête donnée ; "" : aucun filtre actif
        /// </summary>
        public string SQLFilter { get; private set; } = "";

        public void FilterQuery(string Sql)
        {
            SQLFilter = "";
        }
    }
}
