using TemplateObjet.ParamsControl;

namespace Parametre
{
    /// <summary>
    /// L'utilisateur connecté
    /// </summary>
    public static class CurrentUser
    {
        public static IParamsValues Params { get; set; } = new ParamsValues();

        /// <summary>
        /// Les réglages de confort de l'utilisateur sur ce poste (null avant la connexion)
        /// </summary>
        public static TemplateObjet.UtilisateurParam ConfortParams { get; set; }
    }
}
