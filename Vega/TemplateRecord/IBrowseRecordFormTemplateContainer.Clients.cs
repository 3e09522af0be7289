namespace TemplateRecord
{
    /// <summary>
    /// La fenêtre d'une fiche
    /// </summary>
    public partial interface IBrowseRecordFormTemplateContainer
    {
        IBrowseRecordFormTemplate GetContain();
    }
}
