using TemplateObjet.ParamsControl;

namespace Parametre
{
    /// <summary>
    /// Le catalogue des paramètres du programme, que remplissent les plug-ins
    /// </summary>
    public static partial class Params
    {
        public static ParamsSet Set { get; } = new ParamsSet();
    }
}
