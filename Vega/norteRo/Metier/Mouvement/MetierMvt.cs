using RepGestionBase;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Mouvements de magasin (mvtent, mvtmagasin, mvtlig, mvtdet)
    /// </summary>
    public class MetierMvt
    {
        /// <summary>
        /// Sous-type d'un mouvement de magasin (mvtmagasin.soustype)
        /// </summary>
        public enum TypeUniversalMvt
        {
            Aucun = 0
        }

        /// <summary>
        /// Supprime l'entête de mouvements et tout ce qui en dépend
        /// </summary>
        public static void MasseDelete(ContexteMetier ContexteMetier, long No_MvtEnt)
        {
            string magasins = "SELECT no_mvtmagasin FROM mvtmagasin WHERE no_mvtent = " + No_MvtEnt;
            SQLFunctions.Execute(ContexteMetier,
                "DELETE FROM mvtdet WHERE no_mvtlig IN (SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin IN (" + magasins + "))",
                "DELETE FROM mvtlig WHERE no_mvtmagasin IN (" + magasins + ")",
                "DELETE FROM mvtmagasin WHERE no_mvtent = " + No_MvtEnt,
                "DELETE FROM mvtent WHERE no_mvtent = " + No_MvtEnt);
        }
    }

    /// <summary>
    /// Soldes (démarques) : soldeentete et ses magasins
    /// </summary>
    public class MetierSolde
    {
        public static void MasseDelete(ContexteMetier ContexteMetier, long No_SoldeEntete)
        {
            SQLFunctions.Execute(ContexteMetier,
                "DELETE FROM soldemagasin WHERE no_soldeentete = " + No_SoldeEntete,
                "DELETE FROM soldeentete WHERE no_soldeentete = " + No_SoldeEntete);
        }
    }
}
