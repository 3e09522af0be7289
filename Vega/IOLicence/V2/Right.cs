using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IOLicence.V2
{
    /// <summary>
    /// Categorie des droits
    /// </summary>
    public enum RightsCategory
    {
        /// <summary>
        /// Droits d'administration
        /// </summary>
        [Description("Droits d'administration")]
        Admin = 0,
        
        /// <summary>
        /// Droits des ventes
        /// </summary>
        [Description("Droits des ventes")]
        Ventes = 1,

        /// <summary>
        /// Droits de stocks
        /// </summary>
        [Description("Droits des stocks")]
        Stocks = 2,

        /// <summary>
        /// Droits divers
        /// </summary>
        [Description("Autres droits")]
        Divers = 3
    }
    
    /// <summary>
    /// Droits accordés par l'application
    /// </summary>
    public enum Right
    {
        /// <summary>
        /// Utilisateur connecté
        /// </summary>
        [Description("")]
        Connected = 0,
        
        /// <summary>
        /// Accès à l'application
        /// </summary>
        [RightCfg(RightsCategory.Admin)]
        [Description("Administration des applications")]
        AppAccess
    }
    
    /// <summary>
    /// Permission d'une fonction
    /// </summary>
    public enum Permission
    {
        /// <summary>
        /// Aucun droit
        /// </summary>
        [Description("Aucun")]
        None = 0,
        
        /// <summary>
        /// Lecture
        /// </summary>
        [Description("Lecture")]
        RO = 1,
        
        /// <summary>
        /// Lecture/Écriture
        /// </summary>
        [Description("Lecture/Écriture")]
        RW = 2
    }
}
