namespace Filters.Extractor.Filters
{
    /// <summary>
    /// Les lignes en quarantaine qu'une extraction retient
    /// </summary>
    public enum QuarantineState
    {
        Exclude = 0
    }
}
