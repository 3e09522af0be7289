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
        /// <summary>
        /// Une option accordée et sa valeur
        /// </summary>
        public class Option
        {
            public IOLicenceOptions Nom { get; set; }
            public string Valeur { get; set; } = "";
        }

        public string LicenceID { get; set; } = "";
        public List<OriginalToken> OriginalTokens { get; set; } = new List<OriginalToken>();
        public List<Option> Options { get; set; } = new List<Option>();

        /// <summary>
        /// L'option est accordée (valeur non vide et non nulle)
        /// </summary>
        public bool HaveOption(IOLicenceOptions option)
        {
            return Options.Any(o => o.Nom == option && o.Valeur != "" && o.Valeur != "0" && !string.Equals(o.Valeur, "false", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Le spécifique est accordé (option Specifics : liste de noms séparés par des virgules)
        /// </summary>
        public bool HaveSpecific(string Specific)
        {
            return Options.Where(o => o.Nom == IOLicenceOptions.Specifics).SelectMany(o => o.Valeur.Split(',')).Any(v => string.Equals(v.Trim(), Specific, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// La licence du fichier, si l'éditeur l'a signée ; sinon une licence vide, qui n'accorde rien
        /// </summary>
        public static IOLicence Load(string Filename)
        {
            if (File.Exists(Filename))
            {
                Distribution.DistributionFile<IOLicence> file = Distribution.DistributionFile<IOLicence>.ImportFromStdAuthArchiveXml(Filename);
                if (file.IsAuthentified)
                    return file.Data;
                logger.ULog.AppLog.Warning("Licence {0} non authentifiée : ignorée", Filename);
            }
            return new IOLicence();
        }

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
