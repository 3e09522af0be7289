// Tient lieu de : la bibliothèque Certes (client ACME v2), qu'aucun registre ne sert. Ici, ses clés :
// KeyAlgorithm, IKey, KeyFactory, seuls membres qu'appelle HttpServer.LetsEncryptGenerate.
// Clés ECDSA P-256 réelles (BouncyCastle), au format PEM ; empreinte JWK (RFC 7638) et valeur TXT DNS-01 (RFC 8555 §8.4).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Certes
{
    public enum KeyAlgorithm
    {
        ES256
    }

    /// <summary>
    /// Une paire de clés.
    /// </summary>
    public interface IKey
    {
        string ToPem();

        /// <summary>
        /// Valeur de l'enregistrement TXT _acme-challenge qui prouve la possession de cette clé de compte pour ce jeton.
        /// </summary>
        string DnsTxt(string token);
    }

    public static class KeyFactory
    {
        public static IKey NewKey(KeyAlgorithm algorithm)
        {
            ECKeyPairGenerator generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(ECNamedCurveTable.GetOid("P-256"), new SecureRandom()));
            return new EcKey(generator.GenerateKeyPair());
        }

        public static IKey FromPem(string pem)
        {
            AsymmetricCipherKeyPair pair = new PemReader(new StringReader(pem)).ReadObject() as AsymmetricCipherKeyPair;
            if (pair == null)
                throw new ArgumentException("clé PEM EC attendue");
            return new EcKey(pair);
        }
    }

    internal class EcKey : IKey
    {
        internal readonly AsymmetricCipherKeyPair Pair;

        internal EcKey(AsymmetricCipherKeyPair pair)
        {
            Pair = pair;
        }

        public string ToPem()
        {
            StringWriter text = new StringWriter();
            PemWriter pem = new PemWriter(text);
            pem.WriteObject(Pair.Private);
            pem.Writer.Flush();
            return text.ToString();
        }

        /// <summary>
        /// Empreinte JWK de la clé publique : SHA-256 de {"crv","kty","x","y"} en base64url.
        /// </summary>
        internal string Thumbprint
        {
            get
            {
                Org.BouncyCastle.Math.EC.ECPoint q = ((ECPublicKeyParameters)Pair.Public).Q.Normalize();
                string jwk = "{\"crv\":\"P-256\",\"kty\":\"EC\",\"x\":\"" + Base64Url(q.AffineXCoord.GetEncoded())
                    + "\",\"y\":\"" + Base64Url(q.AffineYCoord.GetEncoded()) + "\"}";
                return Base64Url(Sha256(jwk));
            }
        }

        public string DnsTxt(string token)
        {
            return Base64Url(Sha256(token + "." + Thumbprint));
        }

        internal static byte[] Sha256(string text)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        internal static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
