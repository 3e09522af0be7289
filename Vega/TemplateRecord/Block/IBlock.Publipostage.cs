namespace TemplateRecord.Block
{
    /// <summary>
    /// Un bloc de saisie d'une FormBlock : il montre l'objet métier et y range sa saisie
    /// </summary>
    public partial interface IBlock
    {
        void ChargeMetier(object Metier);
        void ValideMetier();
    }
}
