namespace VReport.Graphs.TypeDonnees
{
    /// <summary>
    /// Le dessin d'une série : barres côte à côte (Colonne et Barre_cote_a_cote en sont d'autres noms) ou ligne
    /// </summary>
    public enum TypeGraphSerie
    {
        Bar,
        Ligne,
        Colonne = Bar,
        Barre_cote_a_cote = Bar
    }
}
