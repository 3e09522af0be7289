using System.Linq;

namespace TemplateObjet.API
{
    /// <summary>
    /// Codes EAN-13
    /// </summary>
    public static class Ean13
    {
        /// <summary>
        /// Le chiffre de contrôle de 12 chiffres (poids 1 et 3 en alternance depuis la gauche)
        /// </summary>
        public static char CheckDigit(string digits)
        {
            int sum = digits.Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 3)).Sum();
            return (char)('0' + (10 - sum % 10) % 10);
        }

        /// <summary>
        /// Le code (12 chiffres et sa clé, sans le zéro de tête d'un EAN-13) porte une clé de contrôle juste
        /// </summary>
        public static bool VerificationKey(string Code)
        {
            string digits = (Code ?? "").PadLeft(13, '0');
            return digits.Length == 13 && digits.All(char.IsDigit) && CheckDigit(digits.Substring(0, 12)) == digits[12];
        }

        /// <summary>
        /// Le code EAN-13 tel qu'on l'imprime : 3 123456 789012 ; un autre texte reste tel quel
        /// </summary>
        public static string FormatEan(string Code)
        {
            string digits = (Code ?? "").Trim();
            if (digits.Length == 0 || digits.Length > 13 || !digits.All(char.IsDigit))
                return Code;
            digits = digits.PadLeft(13, '0');
            return digits.Substring(0, 1) + " " + digits.Substring(1, 6) + " " + digits.Substring(7);
        }
    }
}
