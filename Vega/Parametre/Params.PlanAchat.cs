namespace Parametre
{
    public static partial class Params
    {
        /// <summary>
        /// Le code tourne dans un concepteur de fenêtres : rien ne se lit ni ne s'applique
        /// </summary>
    }
}
