using System.Globalization;

namespace VReport.Utilitaires
{
    /// <summary>
    /// Un texte à traduire : le produit est écrit en français, sa traduction est celle de LoadPack
    /// </summary>
    public class LocalizableString
    {
        public string Texte = "";

        public string this[CultureInfo Culture] => LoadResources.LoadPack.Translate(Culture, Texte);

        public override string ToString()
        {
            return Texte;
        }
    }
}
