namespace VReport.Utilitaires
{
    /// <summary>
    /// La taille des photos gardées sur le poste
    /// </summary>
    public enum PhotoSize
    {
        Originale,
        Petite,
        Moyenne,
        Grande
    }
}
