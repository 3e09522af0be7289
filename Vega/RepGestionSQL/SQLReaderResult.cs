/*
 * Holds the outcome of one executed SQLQuery, filling only the field that matches its Type.
 */
using System.Data;

namespace RepGestionSQL;

public class SQLReaderResult
{
    public readonly SQLQuery Query;
    public readonly IDataReader DataReader;
    public readonly int SqlNbRowAltered;
    public readonly object ScalarResult;

    /// <summary>
    /// Not set here; a free slot for data attached by handlers.
    /// </summary>
    public object TraitmentData;

    public SQLReaderResult(SQLQuery Query, object Obj)
    {
        this.Query = Query;
        switch (Query.Type)
        {
            case TypeQuery.Query:
                DataReader = Obj as IDataReader;
                break;

            case TypeQuery.NonQuery:
                // Unboxes Obj as int; other TypeQuery values leave all result fields at their
                // defaults.
                SqlNbRowAltered = (int)Obj;
                break;

            case TypeQuery.Scalar:
                ScalarResult = Obj;
                break;
        }
    }
}
