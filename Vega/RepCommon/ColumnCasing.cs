namespace RepCommon
{
    /// <summary>
    /// Le format d'affichage d'une colonne de liste
    /// </summary>
    public enum ColumnCasing
    {
        Texte,
        Numeric,
        Decimal2,
        Euro,
        Deviset,
        NUMERIQUE_DECIMAL
    }
}
