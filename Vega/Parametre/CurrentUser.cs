using TemplateObjet.ParamsControl;

namespace Parametre
{
    /// <summary>
    /// L'utilisateur connecté
    /// </summary>
    public static class CurrentUser
    {
        public static IParamsValues Params { get; set; } = new ParamsValues();
    }
}
