namespace RepCommon
{
    /// <summary>
    /// Les données de référence d'une saisie automatique de plan d'achats
    /// </summary>
    public enum ListReport
    {
        Commande,
        Recu,
        Sortie
    }
}
