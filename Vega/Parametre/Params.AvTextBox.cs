using System.ComponentModel;

namespace Parametre
{
    public static partial class Params
    {
        /// <summary>
        /// Vrai dans le concepteur de fenêtres
        /// </summary>
        public static bool DesignMode => LicenseManager.UsageMode == LicenseUsageMode.Designtime;

        /// <summary>
        /// Le nombre de choix récents gardés par contrôle de recherche
        /// </summary>
        public static int NombreRecent { get; set; } = 10;
    }
}
