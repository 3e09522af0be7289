using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace TemplateObjet.API
{
    public static class FormatString
    {
        /// <summary>
        /// 'jean-paul' devient 'Jean-Paul'
        /// </summary>
        public static string StylePrenom(string Prenom)
        {
            return CultureInfo.GetCultureInfo("fr-FR").TextInfo.ToTitleCase((Prenom ?? "").ToLower());
        }

        /// <summary>
        /// Les parties non vides, séparées d'une espace
        /// </summary>
        public static string SansChaineVide(params string[] Parties)
        {
            return string.Join(" ", Parties.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }

        public static bool IsNumeric(string Texte)
        {
            return !string.IsNullOrEmpty(Texte) && Texte.All(char.IsDigit);
        }

        /// <summary>
        /// 'bonjour LE monde' devient 'Bonjour le monde'
        /// </summary>
        public static string Style(string Texte)
        {
            string texte = (Texte ?? "").ToLower();
            return texte.Length == 0 ? texte : char.ToUpper(texte[0]) + texte.Substring(1);
        }
    }

    public static class Md5Hash
    {
        /// <summary>
        /// L'empreinte MD5 du contenu du fichier
        /// </summary>
        public static byte[] Hash(string Fichier)
        {
            using (MD5 md5 = MD5.Create())
            using (Stream stream = File.OpenRead(Fichier))
                return md5.ComputeHash(stream);
        }

        public static string HexaHash(byte[] Hash)
        {
            return string.Concat(Hash.Select(b => b.ToString("x2")));
        }
    }
}
