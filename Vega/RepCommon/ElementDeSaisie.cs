using System;

namespace RepCommon
{
    /// <summary>
    /// Les axes d'un plan d'achats (entplan.niveaudetail et niveausaisie en sont des combinaisons).
    /// Rien, Aucun et pa nomment le niveau total ; chaque autre axe n'a qu'un nom, car Enum.GetValues rend un alias deux fois.
    /// Sans [Flags] : Mono écrirait un axe avec les trois noms de 0 (« Aucun, pa, Rayon »).
    /// </summary>
    public enum ElementDeSaisie
    {
        Rien = 0,
        Aucun = 0,
        pa = 0,
        Rayon = 1,
        Famille = 2,
        SousFamille = 4,
        Magasin = 8,
        Marque = 16,
        Category1 = 32,
        Category2 = 64,
        Category3 = 128,
        Category4 = 256,
        Niveau1 = 512,
        Niveau2 = 1024,
        Niveau3 = 2048,
        Niveau4 = 4096,
        Taille = 8192,
        Reserve = 16384
    }
}
