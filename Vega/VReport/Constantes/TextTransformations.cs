namespace VReport.Constantes
{
    /// <summary>
    /// La transformation du texte d'un élément ; IconizeNo, IconizeYes, IconizeYesNo et Iconize se suivent
    /// </summary>
    public enum TextTransformations
    {
        None,
        Upper,
        Lower,
        Capitalize,
        CapitalizeAllWords,
        IconizeNo,
        IconizeYes,
        IconizeYesNo,
        Iconize,
        EncodedPrice,
        EAN13
    }
}
