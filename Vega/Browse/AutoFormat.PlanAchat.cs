namespace Browse
{
    /// <summary>
    /// Donne à une colonne l'expression et le titre d'un type de donnée, sur l'alias de sa table
    /// </summary>
    public static partial class AutoFormat
    {
        public static void ForceFormat(BrowseColumnHeader Colonne, FormatHeaderType Type, string Alias)
        {
            Colonne.ChampSQL = Alias + (Type == FormatHeaderType.MAGASIN ? ".nom" : ".libelle");
            if (string.IsNullOrEmpty(Colonne.Text))
                Colonne.Text = Type == FormatHeaderType.BIG_DIGIT ? "Collection" : Type.ToString().Substring(0, 1) + Type.ToString().Substring(1).ToLower();
        }

        public static void ForceFormat(BrowseColumnHeader Colonne, FormatHeaderType Type, string[] Alias)
        {
            ForceFormat(Colonne, Type, Alias[0]);
        }
    }
}
