namespace Clients.Carte
{
    /// <summary>
    /// Les bons de remise donnés en automatique en fin de ticket : le montant minimum du ticket et le montant du bon
    /// </summary>
    public class ChAuto : FenetreListe
    {
        public ChAuto() : base(new ListeTable("Bons de remise en automatique", "chequeauto", "no_chequeauto", typeof(FicheChAuto), "libelle", "Libellé", "seuil", "Montant minimum du ticket", "montant", "Montant du bon"))
        {
        }
    }

    public class FicheChAuto : FicheTable
    {
        public FicheChAuto() : base("Bon de remise automatique", "chequeauto", null, "libelle", "Libellé", "", "seuil", "Montant minimum du ticket", "0", "montant", "Montant du bon", "0")
        {
        }
    }
}
