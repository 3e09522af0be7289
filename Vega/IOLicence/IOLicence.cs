using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace IOLicence
{
    /// <summary>
    /// Un jeton tel que la licence l'accorde
    /// </summary>
    public class OriginalToken
    {
        public string Uid { get; set; }
        public string LicenceID { get; set; }
        public DateTime DateExpire { get; set; }
        public TokenKind Kind { get; set; }
    }

    /// <summary>
    /// L'état d'un jeton à l'exécution
    /// </summary>
    public class Token
    {
        public OriginalToken OriginalToken { get; }
        public TokenState State { get; set; } = TokenState.Available;

        public Token(OriginalToken original)
        {
            OriginalToken = original;
        }
    }

    /// <summary>
    /// La licence : son identifiant, ses options et ses jetons. Elle est distribuée dans un DistributionFile
    /// signé par l'éditeur, dont seule la clé publique est livrée.
    /// </summary>
    public class IOLicence
    {
        public string LicenceID { get; set; } = "";
        public List<OriginalToken> OriginalTokens { get; set; } = new List<OriginalToken>();

        private static string KeyFile(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(IOLicence).Assembly.Location) ?? "", name);
        }

        private static RSACryptoServiceProvider LoadKey(string name)
        {
            string file = KeyFile(name);
            if (!File.Exists(file))
                return null;
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(File.ReadAllText(file));
            return key;
        }

        /// <summary>
        /// La clé publique de l'éditeur (VegaPublicKey.xml livré avec le programme), null en son absence
        /// </summary>
        public static RSACryptoServiceProvider VEGAPublicKey => LoadKey("VegaPublicKey.xml");

        /// <summary>
        /// La clé privée de l'éditeur, présente seulement chez lui
        /// </summary>
        public static RSACryptoServiceProvider VEGAPrivateKey => LoadKey("VegaPrivateKey.xml");

        /// <summary>
        /// Les certificats publics d'un usage, dans le dossier Certificates/&lt;usage&gt; du programme
        /// </summary>
        public static X509Certificate2[] GetPublicCertificates(string usage)
        {
            string folder = KeyFile(Path.Combine("Certificates", usage));
            if (!Directory.Exists(folder))
                return new X509Certificate2[0];
            return Directory.GetFiles(folder, "*.cer").Select(f => new X509Certificate2(f)).ToArray();
        }
    }
}
