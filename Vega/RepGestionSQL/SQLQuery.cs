/*
 * Describes one SQL statement with its type, an integer UID, and a title and explanation for
 * progress display. When no title or explanation is given, translated default texts are used. A
 * static constructor loads those defaults once and ReloadTitles can refresh them; field
 * initializers copy them as each instance is created. GetQueriesForWhere splits a long value list
 * into several statements built from one format string.
 */
using System.Collections.Generic;
using System.Text;
using LoadResources;

namespace RepGestionSQL;

public class SQLQuery
{
    /// <summary>
    /// Read at each construction, so ReloadTitles affects only queries created afterwards.
    /// </summary>
    private static string DefaultQueryTitle;
    private static string DefaultQueryExplain;

    public readonly int UID;
    /// <summary>
    /// Constructors without a TypeQuery parameter leave it at the enum's default value; it stays
    /// public and writable after construction.
    /// </summary>
    public TypeQuery Type;

    public static void ReloadTitles()
    {
        DefaultQueryTitle = LoadPack.Translate("Collecte et traitement d'informations");
        DefaultQueryExplain = LoadPack.Translate("Le programme explore votre base de données afin de collecter toutes les informations nécessaires puis les mets en forme, veuillez patienter...");
    }
    static SQLQuery()
    {
        ReloadTitles();
    }

    public virtual string Query
    {
        get { return _Query; }
    }

    private readonly string _Query = "";
    public readonly string Title = DefaultQueryTitle;
    public readonly string Explain = DefaultQueryExplain;

    public SQLQuery(int UID, string Query)
    {
        this.UID = UID;
        _Query = Query;
    }

    public SQLQuery(int UID, TypeQuery Type, string Query)
    {
        this.UID = UID;
        _Query = Query;
        this.Type = Type;
    }

    public SQLQuery(int UID, TypeQuery Type, string Query, string Title)
    {
        this.UID = UID;
        _Query = Query;
        this.Type = Type;
        this.Title = Title;
    }

    public SQLQuery(int UID, TypeQuery Type, string Query, string Title, string Explain)
    {
        this.UID = UID;
        _Query = Query;
        this.Type = Type;
        this.Title = Title;
        this.Explain = Explain;
    }

    public SQLQuery(int UID, string Query, string Title)
    {
        this.UID = UID;
        _Query = Query;
        this.Title = Title;
    }

    public SQLQuery(int UID, string Query, string Title, string Explain)
    {
        this.UID = UID;
        _Query = Query;
        this.Title = Title;
        this.Explain = Explain;
    }

    public override string ToString()
    {
        return Query;
    }

    /// <summary>
    /// Quotes each value, doubling embedded single quotes, and fills Query's {0} placeholder with
    /// "WhereField IN (...)". Field F with values a and b'c gives F IN ('a','b''c'). A new
    /// statement starts once the text passes 10,000 characters, checked after each append, so a
    /// chunk can overrun by one value plus the closing parenthesis. Any other braces in Query must
    /// be doubled for string.Format.
    /// </summary>
    public static SQLQuery[] GetQueriesForWhere(string Query, string WhereField, IEnumerable<object> PossiblesValues)
    {
        List<SQLQuery> sqlQueries = new List<SQLQuery>();
        StringBuilder sb = new StringBuilder();
        foreach (object oneValue in PossiblesValues)
        {
            if (sb.Length == 0)
            {
                sb.Append(WhereField);
                sb.Append(" IN (");
                sb.Append("'");
                sb.Append(System.Convert.ToString(oneValue).Replace("'", "''"));
                sb.Append("'");
            }
            else
            {
                sb.Append(",'");
                sb.Append(System.Convert.ToString(oneValue).Replace("'", "''"));
                sb.Append("'");
            }

            if (sb.Length > 10000)
            {
                sb.Append(")");
                sqlQueries.Add(new SQLQuery(0, string.Format(Query, sb.ToString())));
                sb = new StringBuilder();
            }
        }

        sb.Append(")");
        // A lone ')' means no value was added since the last flush, so no statement is emitted; an
        // empty value sequence therefore yields an empty array.
        if (sb.ToString() != ")")
        {
            sqlQueries.Add(new SQLQuery(0, string.Format(Query, sb.ToString())));
        }

        return sqlQueries.ToArray();
    }
}
