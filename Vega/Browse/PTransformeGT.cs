namespace Browse
{
    /// <summary>
    /// Retouche d'une ligne lue par une liste SQL
    /// </summary>
    public delegate void PTransformeGT(System.Data.IDataReader Reader, int l, BrowseColumnHeader[] TmpTableColAdd, Listes.BListViewItemCollection items, Listes.BListViewItem Item);
}
