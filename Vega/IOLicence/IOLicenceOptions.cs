using System;
using System.ComponentModel;

/// <summary>
/// Options disponibles dans une licence.
/// </summary>
namespace IOLicence
{
    /// <summary>
    /// Les options accordées dans la licences.
    /// </summary>
    public enum IOLicenceOptions
    {

        /// <summary>
        /// Version de la licence
        /// </summary>
        [Description("Version de la licence")]
        Version = 0,

        /// <summary>
        /// Phrase d'identification stockée dans le serveur de licence
        /// </summary>
        [Description("Une phrase aléatoire pour la vérification par internet")]
        Passphrase = 1,

        /// <summary>
        /// Version générale à laquelle la licence donne accès
        /// </summary>
        [Description("Version accordée")]
        Release = 2,

        /// <summary>
        /// Version maximale autorisée
        /// </summary>
        [Description("Version accordée (plus précis)")]
        MaxVersion = 3,

        /// <summary>
        /// Numéro de serie de la licence
        /// </summary>
        [Description("Numéro de la licence")]
        Serial = 4,

        /// <summary>
        /// Nom d'autorisation (nom de la personne phisique ou morale propriétaire de la licence)
        /// </summary>
        [Description("Propriétaire")]
        Name = 5,

        /// <summary>
        /// Nombre de boutiques (ou magasins)
        /// </summary>
        [Description("Nombre de boutiques/magasins")]
        NbMagasins = 6,

        /// <summary>
        /// Nombre de jeton caisse
        /// </summary>
        [Description("Nombre de jetons caisses")]
        NbCaisses = 7,

        /// <summary>
        /// Nombre de jeton gestion
        /// </summary>
        [Description("Nombre de jetons de postes de gestion")]
        NbPosteGestions = 8,

        /// <summary>
        /// Nombre de jeton de consultation
        /// </summary>
        [Description("Nombre de jetons de postes de consultation")]
        NbPosteConsultations = 9,

        /// <summary>
        /// Nombre de jetons de showroom
        /// </summary>
        [Description("Nombre de jetons de showroom")]
        NbShowRooms = 10,

        /// <summary>
        /// Nombre de postes consoles
        /// </summary>
        [Description("Nombre de poste consoles")]
        NbConsoles = 11,

        /// <summary>
        /// Option de site internet
        /// </summary>
        [Description("Option de site internet")]
        [Obsolete]
        OptionSiteInternet = 12,

        /// <summary>
        /// Option d'exportation des elements d'editions modifiés
        /// </summary>
        [Description("Option d'exportation des éléments d'éditions modifiés")]
        OptionExportEditionElements = 13,

        /// <summary>
        /// Nombre de replicateurs autorisés
        /// </summary>
        [Description("Nombre de réplicateurs autorisés")]
        OptionNbReplicateurs = 14,

        /// <summary>
        /// Option d'étiquettes
        /// </summary>
        [Description("Option de création d'étiquettes")]
        [Obsolete("Utiliser les nouvelles options pour le format et les données !")]
        OptionCreateEtiquette = 15,

        /// <summary>
        /// Option d'utilisation des PocketPC
        /// </summary>
        [Description("Pocket PC")]
        OptionPocketPC = 16,

        /// <summary>
        /// Option PI
        /// </summary>
        [Description("Portable d'inventaire")]
        OptionPortableInvent = 17,

        /// <summary>
        /// Option d'import d'inventaires
        /// </summary>
        [Description("Importation d'inventaires")]
        OptionImportInvent = 18,

        /// <summary>
        /// Option de plugin d'exportation
        /// </summary>
        [Description("Exportation de données via SQL")]
        PluginDataExport = 19,

        /// <summary>
        /// Option d'exportation de rapport en CSV
        /// </summary>
        [Description("Exportation de rapports en csv")]
        OptionCsvExportReports = 20,

        /// <summary>
        /// Option de plugin d'importation
        /// </summary>
        [Description("Importation de données")]
        PluginDataImport = 21,

        /// <summary>
        /// Options specifiques accordées
        /// </summary>
        [Description("Spécifiques accordés")]
        Specifics = 22,

        /// <summary>
        /// Option de comptabilisation des passages en boutique
        /// </summary>
        [Description("Compteurs de passages")]
        OptionCompteursPassages = 23,

        /// <summary>
        /// Nombre de jeton de postes de consoles négoces
        /// </summary>
        [Description("Nombre de jetons de consoles négoces")]
        NbNegoces,

        /// <summary>
        /// Défini la date d'expiration de la licence
        /// </summary>
        [Description("Expiration de la licence")]
        ExpirationDate,

        /// <summary>
        /// Défini la possibilité d'avoir plusieurs valeurs de tarif client
        /// </summary>
        [Description("Tarifications multiples")]
        OptionMultiTarification,

        /// <summary>
        /// Défini si la licence est autorisée pour IPS
        /// </summary>
        [Description("Option iPolaris Store")]
        [Obsolete]
        OptionIPolarisStore,

        /// <summary>
        /// Option WEB de l'application
        /// </summary>
        [Description("Interface web")]
        [Obsolete]
        OptionElectryon,

        /// <summary>
        /// Proxy pour les synchronisations
        /// </summary>
        [Description("Proxy lors des synchronisations")]
        BddProxy,

        /// <summary>
        /// Sauvegardes des bases en ligne
        /// </summary>
        [Description("Sauvegardes Polaris en ligne")]
        BddRemoteSave,

        /// <summary>
        /// Prestashop
        /// </summary>
        [Description("Pont PrestaShop")]
        [Obsolete]
        OptionPrestaShop,

        /// <summary>
        /// Option de listes de licences
        /// </summary>
        [Description("Listes de licences")]
        Lists,

        /// <summary>
        /// Option de création de format d'étiquettes
        /// </summary>
        [Description("Option de modification de format d'étiquettes")]
        OptionFormatEtiquette,

        /// <summary>
        /// Option de création de données d'étiquettes
        /// </summary>
        [Description("Option de modification de données des étiquettes")]
        OptionDonneesEtiquette,

        /// <summary>
        /// Nombre de sites IPS autorisés
        /// </summary>
        [Description("Nombre de sites IPS autorisés")]
        NbSitesInternetIPS,

        /// <summary>
        /// Nombre de sites de consultations autorisés
        /// </summary>
        [Description("Nombre de sites de consultations autorisés")]
        NbSitesInternetConsultation,

        /// <summary>
        /// Nombre de sites Prestashop autorisés
        /// </summary>
        [Description("Nombre de sites Prestashop autorisés")]
        NbSitesInternetPrestashop,

        /// <summary>
        /// Nombre de sites autres autorisés
        /// </summary>
        [Description("Nombre de sites autres autorisés")]
        NbSitesInternetExternes,
        
        /// <summary>
        /// Nombre de connexions autorisées au méta-Central
        /// </summary>
        [Description("Nombre de connexions autorisées au méta-Central")]
        NbMetaCentral,

        /// <summary>
        /// Conception des analyses décisionnelles (BI)
        /// </summary>
        [Description("Designer BI")]
        DesignerBI
    }
    
    /// <summary>
    /// Type de modifications
    /// </summary>
    public enum OptionModifierType
    {
        /// <summary>
        /// Date de validté maximale
        /// </summary>
        ValidUntil= 1,

        /// <summary>
        /// Date de validte minimale
        /// </summary>
        ValidSince = 2
    }
    
    /// <summary>
    /// Type de jetons accordées
    /// </summary>
    [Description("Type de jetons disponibles de l'application")]
    public enum TokenKind
    {
        /// <summary>
        /// Poste caisse
        /// </summary>
        [Description("Caisse")]
        Caisse,
        
        /// <summary>
        /// Serveur Central
        /// </summary>
        [Description("Central")]
        Central,
        
        /// <summary>
        /// Postes de gestion
        /// </summary>
        [Description("Poste de gestion")]
        Gestion,
        
        /// <summary>
        /// Console
        /// </summary>
        [Description("Console")]
        Console,
        
        /// <summary>
        /// Gestion showroom
        /// </summary>
        [Description("Showroom")]
        Showroom,
        
        /// <summary>
        /// Postes de consultation
        /// </summary>
        [Description("Poste de consultation")]
        Consultation,

        /// <summary>
        /// Consoles de négoce
        /// </summary>
        [Description("Console de négoce")]
        Negoce,
        /// <summary>
        /// The members have no explicit values, so they follow declaration order: Caisse is 0
        /// through Negoce 6, and CloseSurface is 7. Inserting a member before this one renumbers
        /// it. ContexteFrontEnd compares the profile token with this member to build one of the
        /// flags it passes to its base class.
        /// </summary>
        CloseSurface
    }

    /// <summary>
    /// Véhicule de informations de disponibilité de jetons
    /// </summary>
    [Flags]
    public enum TokenState
    {
        /// <summary>
        /// Disponible
        /// </summary>
        Available = 1, // 1
        
        /// <summary>
        /// Utilisé
        /// </summary>
        Used = 2, // 2

        /// <summary>
        /// En cours de remplacement
        /// </summary>
        ReplaceMode = 8 // 8
    }
}
