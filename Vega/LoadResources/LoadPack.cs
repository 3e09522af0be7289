using System;
using System.Globalization;

namespace LoadResources
{
    /// <summary>
    /// Ressources du produit : traductions, versions et informations
    /// </summary>
    public static class LoadPack
    {
        public static CultureInfo CurrentCulture { get; set; } = CultureInfo.GetCultureInfo("fr-FR");

        public static string ProductName { get; } = "Vega";

        public static Version ProductVersion { get; } = typeof(LoadPack).Assembly.GetName().Version;

        /// <summary>
        /// Version de PostgreSQL conseillée
        /// </summary>
        public static Version PostgreSQL_Conseillee { get; } = new Version(15, 0);

        /// <summary>
        /// Version plus ancienne acceptée pour les très grosses bases
        /// </summary>
        public static Version PostgreSQL_Conseilleeold { get; } = new Version(13, 0);

        /// <summary>
        /// Le produit est écrit en français : le texte est sa propre traduction
        /// </summary>
        public static string Translate(string text)
        {
            return text;
        }

        public static string StringFormat(string format, params object[] args)
        {
            return string.Format(CurrentCulture, Translate(format), args);
        }
    }
}
