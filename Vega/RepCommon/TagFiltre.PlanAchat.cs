namespace RepCommon
{
    /// <summary>
    /// Le critère de filtre d'un axe de plan d'achats : sa colonne
    /// </summary>
    public static partial class TagFiltre
    {
        public static string Return(ElementDeSaisie Element)
        {
            return TagNInterne.Return(Element);
        }
    }
}
