namespace RepCommon
{
    /// <summary>
    /// État de quarantaine (suppression logique) d'une ligne
    /// </summary>
    public enum TypeQuarantaine
    {
        NonRenseigne = -1,
        Aucune = 0,
        Envoi = 1,
        Recieve = 2,
        Nothing = Aucune
    }

    /// <summary>
    /// Type d'un code barre (code.type)
    /// </summary>
    public enum TTypeDeCode
    {
        TTDC_Non_Defini = 0,
        CodesBarresEAN = 1,
        CodesBarresEAN8 = 2,
        TTDC_Defini = 3
    }

    /// <summary>
    /// Type d'un code barre vu des codes d'un article : code principal ou doublon
    /// </summary>
    public enum ETypeCode
    {
        eGENCOD = 1,
        eDOUBLON = 9
    }

    /// <summary>
    /// Unité de mesure d'un modèle (modele.unite)
    /// </summary>
    public enum SystemeMetrique
    {
        Aucun = 0,
        Metre = 1,
        Kilogramme = 2,
        Litre = 3
    }

    /// <summary>
    /// Type d'un modèle (4 bits de poids faible de modele.flag)
    /// </summary>
    public enum TypeModeles
    {
        Standard = 0,
        Service = 1,
        Lot = 2
    }

    /// <summary>
    /// Type d'un mouvement de stock (entmvt.flag_type)
    /// </summary>
    public enum TypeMvt
    {
        EnCde = 1,
        EnRecCde = 11,
        EnRetour = 130,
        EnSortie = 134,
        EnPrixAchat = 256,
        EnMvt = 259,
        Reception = EnRecCde
    }

    /// <summary>
    /// Nature d'un fichier de réception de douchette (entrecbar.flag)
    /// </summary>
    public enum OpRec
    {
        EnCommande = 0,
        EnFournisseur = 1
    }

    /// <summary>
    /// Nature d'un fichier de mouvement de douchette (entmvtbar.flag)
    /// </summary>
    public enum OpMvt
    {
        EnSortie = 0,
        EnRetour = 1
    }

    /// <summary>
    /// Nature d'un fichier de changement de prix de douchette (entprixbar.flag)
    /// </summary>
    public static class OpPrix
    {
        public const int TousMagasins = 0;
        public const int Magasin = 1;
        public const int Solde = 2;

        public static int Flag(string No_Magasin, string No_SoldeEntete)
        {
            if (!string.IsNullOrEmpty(No_SoldeEntete) && No_SoldeEntete != "%nil%")
                return Solde;
            return string.IsNullOrEmpty(No_Magasin) || No_Magasin == "%nil%" ? TousMagasins : Magasin;
        }
    }
}
