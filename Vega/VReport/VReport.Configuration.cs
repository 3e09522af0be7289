namespace VReport
{
    /// <summary>
    /// Un rapport et ses options
    /// </summary>
    public partial class VReport
    {
        /// <summary>
        /// Ne pas marquer les fiches en quarantaine
        /// </summary>
        public bool SkipQuarantaine;
    }
}
