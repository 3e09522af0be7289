/*
 * Maps a reader row into a new or given T by prefix.
 */
namespace RepGestionSQL.AutoSql
{
    public interface AutoSqlIMapper<T> where T : IAutoSql
    {
        T Map(System.Data.IDataReader reader, string prefix);
        void Map(T obj, System.Data.IDataReader reader, string prefix);
    }
}
