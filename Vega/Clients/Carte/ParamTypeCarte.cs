/*
 * Lists the loyalty card types of table typecarte and edits one in a form where the "false"
 * default makes FicheTable show the internal flag as an unchecked checkbox.
 */
namespace Clients.Carte
{
    /// <summary>
    /// Les types des cartes de fidélité
    /// </summary>
    public class ParamTypeCarte : FenetreListe
    {
        public ParamTypeCarte() : base(new ListeTable("Types des cartes", "typecarte", "no_typecarte", typeof(FicheTypeCarte), "libelle", "Libellé", "interne", "Interne"))
        {
        }
    }

    public class FicheTypeCarte : FicheTable
    {
        public FicheTypeCarte() : base("Type de carte", "typecarte", null, "libelle", "Libellé", "", "interne", "Interne", "false")
        {
        }
    }
}
