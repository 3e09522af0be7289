/*
 * Models one line of a handheld-scanner file, read against its article, with one subclass each for
 * receipts, returns or exits, and price changes. Every subclass forwards the same fifteen
 * constructor arguments unchanged to the base. The base keeps the article numbers and the three
 * prices as read-only fields, set once at construction. The subclass type alone tells which kind
 * of file a line comes from.
 */
namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Une ligne de fichier de douchette lue sur son article : prix du fichier (PV), de l'article (PA, PrixVA)
    /// </summary>
    public abstract class Elt
    {
        /// <summary>
        /// Readonly: these six values cannot change after the constructor runs.
        /// </summary>
        public readonly long No_Article;
        public readonly long No_CritMod;
        public readonly long No_LibTaille;
        /// <summary>
        /// PV is the price read from the file; PA and PrixVA are the article's prices.
        /// </summary>
        public readonly decimal PV;
        public readonly decimal PA;
        public readonly decimal PrixVA;

        /// <summary>
        /// Protected, so a line can only be built through one of the three subclasses.
        /// </summary>
        protected Elt(long No_Ligne, long No_Article, string Code, long No_CritMod, long No_LibTaille, decimal PV, decimal PrixHT, decimal PA, decimal NoTaille,
            decimal PrixVA, int Stock, string LibTaille, int Cpt, int No_Taille, long No_Marque)
        {
            this.No_Article = No_Article;
            this.No_CritMod = No_CritMod;
            this.No_LibTaille = No_LibTaille;
            this.PV = PV;
            this.PA = PA;
            this.PrixVA = PrixVA;
        }
    }

    /// <summary>
    /// Ligne d'un fichier de réception
    /// </summary>
    public class EltRecCde : Elt
    {
        /// <summary>
        /// Adds no state; the type marks the line as coming from a receipt file.
        /// </summary>
        public EltRecCde(long No_Ligne, long No_Article, string Code, long No_CritMod, long No_LibTaille, decimal PV, decimal PrixHT, decimal PA, decimal NoTaille,
            decimal PrixVA, int Stock, string LibTaille, int Cpt, int No_Taille, long No_Marque)
            : base(No_Ligne, No_Article, Code, No_CritMod, No_LibTaille, PV, PrixHT, PA, NoTaille, PrixVA, Stock, LibTaille, Cpt, No_Taille, No_Marque)
        {
        }
    }

    /// <summary>
    /// Ligne d'un fichier de retour ou de sortie
    /// </summary>
    public class EltMvt : Elt
    {
        /// <summary>
        /// Adds no state; the type marks a return or exit file line.
        /// </summary>
        public EltMvt(long No_Ligne, long No_Article, string Code, long No_CritMod, long No_LibTaille, decimal PV, decimal PrixHT, decimal PA, decimal NoTaille,
            decimal PrixVA, int Stock, string LibTaille, int Cpt, int No_Taille, long No_Marque)
            : base(No_Ligne, No_Article, Code, No_CritMod, No_LibTaille, PV, PrixHT, PA, NoTaille, PrixVA, Stock, LibTaille, Cpt, No_Taille, No_Marque)
        {
        }
    }

    /// <summary>
    /// Ligne d'un fichier de changement de prix
    /// </summary>
    public class EltPrix : Elt
    {
        /// <summary>
        /// Adds no state; the type marks a price-change file line.
        /// </summary>
        public EltPrix(long No_Ligne, long No_Article, string Code, long No_CritMod, long No_LibTaille, decimal PV, decimal PrixHT, decimal PA, decimal NoTaille,
            decimal PrixVA, int Stock, string LibTaille, int Cpt, int No_Taille, long No_Marque)
            : base(No_Ligne, No_Article, Code, No_CritMod, No_LibTaille, PV, PrixHT, PA, NoTaille, PrixVA, Stock, LibTaille, Cpt, No_Taille, No_Marque)
        {
        }
    }
}
