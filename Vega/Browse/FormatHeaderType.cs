/*
 * Lists the data types that AutoFormat.ForceFormat maps to a column's SQL expression and default
 * title.
 */
namespace Browse
{
    public enum FormatHeaderType
    {
        RFS,
        FAMILLE,
        RAYON,
        MARQUE,
        MAGASIN,
        CATEGORIE1,
        CATEGORIE2,
        CATEGORIE3,
        CATEGORIE4,
        NIVEAU1,
        NIVEAU2,
        NIVEAU3,
        NIVEAU4,
        BIG_DIGIT
    }
}
