// Tient lieu de : la bibliothèque Certes (client ACME v2), qu'aucun registre ne sert. Ici, le client : AcmeContext,
// le compte, la commande, l'autorisation et le défi DNS-01, la demande de certificat (CsrInfo) et le PFX,
// seuls membres qu'appelle HttpServer.LetsEncryptGenerate. Il ne joint que l'autorité ACME locale (AcmeAuthority.cs) :
// WellKnownServers.LetsEncryptV2 désigne cette machine, jamais un serveur public.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Certes.Acme;
using Certes.Acme.Resource;
using Certes.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Certes
{
    /// <summary>
    /// Client ACME d'un compte, défini par sa clé.
    /// </summary>
    public class AcmeContext
    {
        private readonly AcmeAuthority _Authority;

        public IKey AccountKey { get; }

        /// <param name="authority">autorité à joindre ; par défaut celle de l'adresse, qui doit être sur cette machine</param>
        public AcmeContext(Uri directoryUri, IKey accountKey = null, AcmeAuthority authority = null)
        {
            _Authority = authority ?? AcmeAuthority.For(directoryUri);
            AccountKey = accountKey ?? KeyFactory.NewKey(KeyAlgorithm.ES256);
        }

        /// <summary>
        /// Le compte déjà ouvert avec cette clé ; erreur s'il n'existe pas.
        /// </summary>
        public Task<IAccountContext> Account()
        {
            return Task.FromResult<IAccountContext>(_Authority.FindAccount((EcKey)AccountKey));
        }

        public Task<IAccountContext> NewAccount(string email, bool termsOfServiceAgreed)
        {
            return Task.FromResult<IAccountContext>(_Authority.NewAccount((EcKey)AccountKey, email, termsOfServiceAgreed));
        }

        public Task<OrderContext> NewOrder(IList<string> identifiers)
        {
            return Task.FromResult(_Authority.NewOrder(_Authority.FindAccount((EcKey)AccountKey), identifiers));
        }
    }

    /// <summary>
    /// Champs du sujet de la demande de certificat.
    /// </summary>
    public class CsrInfo
    {
        public string CountryName { get; set; }
        public string State { get; set; }
        public string Locality { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
        public string CommonName { get; set; }

        internal X509Name ToX509Name()
        {
            List<DerObjectIdentifier> oids = new List<DerObjectIdentifier>();
            List<string> values = new List<string>();
            foreach (KeyValuePair<DerObjectIdentifier, string> field in new[] {
                new KeyValuePair<DerObjectIdentifier, string>(X509Name.C, CountryName),
                new KeyValuePair<DerObjectIdentifier, string>(X509Name.ST, State),
                new KeyValuePair<DerObjectIdentifier, string>(X509Name.L, Locality),
                new KeyValuePair<DerObjectIdentifier, string>(X509Name.O, Organization),
                new KeyValuePair<DerObjectIdentifier, string>(X509Name.OU, OrganizationUnit),
                new KeyValuePair<DerObjectIdentifier, string>(X509Name.CN, CommonName) })
            {
                if (!string.IsNullOrEmpty(field.Value))
                {
                    oids.Add(field.Key);
                    values.Add(field.Value);
                }
            }
            return new X509Name(oids, values);
        }
    }

    /// <summary>
    /// Certificat délivré et certificats de ses émetteurs.
    /// </summary>
    public class CertificateChain
    {
        internal readonly X509Certificate Certificate;
        internal readonly X509Certificate[] Issuers;

        internal CertificateChain(X509Certificate certificate, params X509Certificate[] issuers)
        {
            Certificate = certificate;
            Issuers = issuers;
        }

        public PfxBuilder ToPfx(IKey privateKey)
        {
            return new PfxBuilder(this, (EcKey)privateKey);
        }
    }
}

namespace Certes.Pkcs
{
    /// <summary>
    /// Fichier PKCS#12 (.pfx) : clé privée et chaîne de certificats.
    /// </summary>
    public class PfxBuilder
    {
        private readonly CertificateChain _Chain;
        private readonly EcKey _Key;

        internal PfxBuilder(CertificateChain chain, EcKey key)
        {
            _Chain = chain;
            _Key = key;
        }

        public byte[] Build(string friendlyName, string password)
        {
            List<X509CertificateEntry> chain = new List<X509CertificateEntry> { new X509CertificateEntry(_Chain.Certificate) };
            foreach (X509Certificate issuer in _Chain.Issuers)
                chain.Add(new X509CertificateEntry(issuer));
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(_Key.Pair.Private), chain.ToArray());
            using (MemoryStream pfx = new MemoryStream())
            {
                store.Save(pfx, password.ToCharArray(), new SecureRandom());
                return pfx.ToArray();
            }
        }
    }
}

namespace Certes.Acme
{
    public static class WellKnownServers
    {
        /// <summary>
        /// L'autorité ACME locale de cette machine (en lieu et place de Let's Encrypt).
        /// </summary>
        public static Uri LetsEncryptV2 { get; } = new Uri("https://127.0.0.1/acme/directory");
    }

    public interface IAccountContext
    {
    }

    /// <summary>
    /// Une commande de certificat pour des noms de domaine.
    /// </summary>
    public class OrderContext
    {
        internal readonly AcmeAuthority Authority;
        internal readonly List<AuthorizationContext> Authz = new List<AuthorizationContext>();

        internal OrderContext(AcmeAuthority authority)
        {
            Authority = authority;
        }

        public Task<IEnumerable<AuthorizationContext>> Authorizations()
        {
            return Task.FromResult<IEnumerable<AuthorizationContext>>(Authz);
        }

        /// <summary>
        /// Envoie la demande de certificat (PKCS#10, signée par la clé du certificat) et reçoit le certificat délivré.
        /// </summary>
        public Task<CertificateChain> Generate(CsrInfo csr, IKey key)
        {
            EcKey ecKey = (EcKey)key;
            Pkcs10CertificationRequest request = new Pkcs10CertificationRequest(
                new Asn1SignatureFactory("SHA256withECDSA", ecKey.Pair.Private), csr.ToX509Name(), ecKey.Pair.Public, null);
            return Task.FromResult(Authority.Finalize(this, request.GetDerEncoded()));
        }
    }

    /// <summary>
    /// L'autorisation d'un nom de domaine, prouvée par un défi DNS-01.
    /// </summary>
    public class AuthorizationContext
    {
        internal readonly string Identifier;
        internal readonly ChallengeContext DnsChallenge;

        internal AuthorizationContext(string identifier, ChallengeContext dnsChallenge)
        {
            Identifier = identifier;
            DnsChallenge = dnsChallenge;
        }

        public Task<ChallengeContext> Dns()
        {
            return Task.FromResult(DnsChallenge);
        }
    }

    /// <summary>
    /// Le défi DNS-01 : publier DnsTxt(Token) en TXT sous _acme-challenge.&lt;domaine&gt;, puis demander la validation.
    /// </summary>
    public class ChallengeContext
    {
        internal readonly AcmeAuthority Authority;
        internal readonly AccountContext Account;
        internal readonly string Identifier;
        internal ChallengeStatus Status = ChallengeStatus.Pending;

        public string Token { get; }

        internal ChallengeContext(AcmeAuthority authority, AccountContext account, string identifier, string token)
        {
            Authority = authority;
            Account = account;
            Identifier = identifier;
            Token = token;
        }

        public Task<Challenge> Validate()
        {
            return Task.FromResult(Authority.Validate(this));
        }
    }
}

namespace Certes.Acme.Resource
{
    public enum ChallengeStatus
    {
        Pending,
        Processing,
        Valid,
        Invalid
    }

    public class AcmeError
    {
        public string Detail { get; set; }
    }

    public class Challenge
    {
        public ChallengeStatus? Status { get; set; }
        public AcmeError Error { get; set; }
    }
}
