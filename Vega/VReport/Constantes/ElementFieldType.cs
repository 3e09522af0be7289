namespace VReport.Constantes
{
    /// <summary>
    /// Le type des données d'un élément de rapport
    /// </summary>
    public enum ElementFieldType
    {
        Texte,
        Money,
        UnitPrice,
        Multiplic,
        Percentage,
        Quantity,
        Decimal,
        Reference,
        Enum,
        Bool,
        CodeBon,
        Date,
        Image,
        RefPhoto,
        Heure,
        Trimestre,
        Semaine,
        Quinzaine,
        Mois
    }
}
