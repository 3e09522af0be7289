using IOLicence;

namespace TemplateObjet.Interfaces
{
    /// <summary>
    /// Un élément qu'un Categoriseur range par le chemin de sa catégorie (niveaux séparés par '|')
    /// </summary>
    public partial interface ICategorizableItem
    {
        string CategoryPath { get; set; }
        string Titre { get; set; }
        string Image { get; }
        bool IsEnabled(Rights Rights);
    }
}
