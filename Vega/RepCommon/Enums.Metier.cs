namespace RepCommon
{
    /// <summary>
    /// État de mise à jour d'un document de stock (entmvt.maj, entcde.maj)
    /// </summary>
    public enum OpMaj
    {
        /// <summary>En cours : les codes du document sont en train de monter</summary>
        CodeInter = -1,
        /// <summary>Validé : les lignes sont montées</summary>
        TabInter = 2,
        /// <summary>Plan d'achats utilisable (entplan.maj)</summary>
        MiseEnReception = 2
    }

    /// <summary>
    /// État d'une ligne de fichier de douchette (reccode.maj, mvtcode.maj, prixcode.maj)
    /// </summary>
    public enum ERowState
    {
        Unchanged = 0,
        Inserted = 1,
        Modified = 2
    }

    /// <summary>
    /// Type d'une commande (entcde.flag_type)
    /// </summary>
    public enum TypeCde
    {
        Saison = 0,
        Reassort = 1,
        Partiel = 2
    }

    /// <summary>
    /// Rayon d'un code barre interne : son chiffre après le préfixe 2
    /// </summary>
    public enum ERayonRep
    {
        Texcom = 0
    }

    /// <summary>
    /// Conditions SQL sur la table code
    /// </summary>
    public static class ConditionCode
    {
        /// <summary>
        /// Le code (de l'alias donné) est celui d'un article : relié à un critère et une taille
        /// </summary>
        public static string RetourWhereArticle(string Alias)
        {
            return string.Format("EXISTS (SELECT 1 FROM critcode AS cca WHERE cca.no_code = {0}.no_code)", Alias);
        }
    }
}
