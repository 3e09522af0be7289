/*
 * Numeric cell editor: the text is read as a decimal after all whitespace is removed, and
 * validation fails while it cannot be read.
 */
using System.Globalization;
using System.Linq;

namespace Listes
{
    /// <summary>
    /// L'éditeur numérique d'une cellule : Donnee est le nombre saisi (vide : 0)
    /// </summary>
    public partial class AvRControlNumeriqueString : AvRControl
    {
        private bool Lit(out decimal Valeur)
        {
            string texte = new string(Text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            Valeur = 0;
            // Empty text is valid and gives 0. The second parse retries with commas turned into
            // dots under the invariant culture.
            return texte == "" || decimal.TryParse(texte, NumberStyles.Number, CultureInfo.CurrentCulture, out Valeur)
                || decimal.TryParse(texte.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out Valeur);
        }

        public override object Donnee => Lit(out decimal valeur) ? valeur : 0m;

        public override bool OnValidating()
        {
            return Lit(out decimal valeur);
        }
    }
}
