namespace VReport.Constantes
{
    /// <summary>
    /// La longueur des libellés
    /// </summary>
    public enum ReportLibFormat
    {
        Longest,
        Shortest,
        Complete
    }
}
