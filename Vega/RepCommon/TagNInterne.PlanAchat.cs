/*
 * Maps a single purchase-plan axis to the name of its detplan column.
 */
namespace RepCommon
{
    /// <summary>
    /// La colonne de detplan d'un axe de plan d'achats
    /// </summary>
    public static partial class TagNInterne
    {
        public static string Return(ElementDeSaisie Element)
        {
            // Only single axes match. A combined value such as Rayon | Famille (1 + 2 = 3), the
            // zero total level and Reserve all fall to the default and return an empty string.
            switch (Element)
            {
                case ElementDeSaisie.Rayon: return "no_rayon";
                case ElementDeSaisie.Famille: return "no_famille";
                case ElementDeSaisie.SousFamille: return "no_sous_famille";
                case ElementDeSaisie.Magasin: return "no_magasin";
                case ElementDeSaisie.Marque: return "no_marque";
                case ElementDeSaisie.Category1: return "no_categorie1";
                case ElementDeSaisie.Category2: return "no_categorie2";
                case ElementDeSaisie.Category3: return "no_categorie3";
                case ElementDeSaisie.Category4: return "no_categorie4";
                case ElementDeSaisie.Niveau1: return "no_niveau1";
                case ElementDeSaisie.Niveau2: return "no_niveau2";
                case ElementDeSaisie.Niveau3: return "no_niveau3";
                case ElementDeSaisie.Niveau4: return "no_niveau4";
                case ElementDeSaisie.Taille: return "no_libtaille";
                default: return "";
            }
        }
    }
}
