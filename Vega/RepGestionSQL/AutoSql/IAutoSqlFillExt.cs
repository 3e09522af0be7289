namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// Interface à implementer pour les classes IAutoSql 
    /// Permet d'ajouter des méthodes à appeler après un "Fill"
    /// </summary>
    public interface IAutoSqlFillExt 
    {
        /// <summary>
        /// Returns nothing, so any work done here must update the object itself.
        /// </summary>
        void PostFill();
    }
}
