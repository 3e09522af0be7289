namespace VReport.Constantes
{
    /// <summary>
    /// Le regroupement des valeurs d'une colonne
    /// </summary>
    public enum VReportAgregatMode
    {
        Invariant,
        List,
        Average,
        Maximum,
        Minimum,
        Sum
    }
}
