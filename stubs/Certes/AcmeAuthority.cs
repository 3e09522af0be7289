// Tient lieu de : le serveur ACME v2 que joint la bibliothèque Certes (Let's Encrypt), pour une adresse de cette machine.
// Autorité locale en mémoire : comptes (par empreinte de clé), commandes, défis DNS-01 vérifiés dans la zone TXT
// de cette machine (DnsTxtRecords, où le crochet OnDns01Validation de l'hôte publie), certificats signés par sa propre racine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Certes.Acme.Resource;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Certes.Acme
{
    internal class AccountContext : IAccountContext
    {
        internal readonly EcKey Key;
        internal readonly string Email;

        internal AccountContext(EcKey key, string email)
        {
            Key = key;
            Email = email;
        }
    }

    /// <summary>
    /// Autorité ACME de cette machine.
    /// </summary>
    public class AcmeAuthority
    {
        private static readonly ConcurrentDictionary<string, AcmeAuthority> _Authorities = new ConcurrentDictionary<string, AcmeAuthority>();

        private readonly SecureRandom _Random = new SecureRandom();
        private readonly AsymmetricCipherKeyPair _CaKey;
        private readonly X509Certificate _CaCertificate;
        private readonly ConcurrentDictionary<string, AccountContext> _Accounts = new ConcurrentDictionary<string, AccountContext>();

        /// <summary>
        /// Zone DNS de cette machine : valeur TXT par nom, lue par la validation DNS-01.
        /// </summary>
        public ConcurrentDictionary<string, string> DnsTxtRecords { get; } = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// L'autorité servie à cette adresse, qui doit désigner cette machine.
        /// </summary>
        public static AcmeAuthority For(Uri directory)
        {
            // This stub accepts only loopback addresses, whereas Certes joins any ACME directory
            // URL, such as that of Let's Encrypt.
            if (!directory.IsLoopback)
                throw new NotSupportedException("seule une autorité ACME de cette machine peut être jointe : " + directory);
            return _Authorities.GetOrAdd(directory.AbsoluteUri, uri => new AcmeAuthority());
        }

        private AcmeAuthority()
        {
            ECKeyPairGenerator generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(ECNamedCurveTable.GetOid("P-256"), _Random));
            _CaKey = generator.GenerateKeyPair();
            X509Name name = new X509Name("CN=Autorite ACME locale");
            X509V3CertificateGenerator root = NewCertificate(name, name, _CaKey.Public, 3650);
            root.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            // In this stub, leaf certificates are signed directly by this self-signed root, made
            // anew for each authority instance, and not through the public chain that Let's
            // Encrypt issues under.
            _CaCertificate = root.Generate(new Asn1SignatureFactory("SHA256withECDSA", _CaKey.Private, _Random));
        }

        internal AccountContext FindAccount(EcKey key)
        {
            AccountContext account;
            if (!_Accounts.TryGetValue(key.Thumbprint, out account))
                throw new InvalidOperationException("aucun compte ACME pour cette clé");
            return account;
        }

        internal AccountContext NewAccount(EcKey key, string email, bool termsOfServiceAgreed)
        {
            if (!termsOfServiceAgreed)
                throw new InvalidOperationException("les conditions d'utilisation doivent être acceptées");
            return _Accounts.GetOrAdd(key.Thumbprint, k => new AccountContext(key, email));
        }

        internal OrderContext NewOrder(AccountContext account, IList<string> identifiers)
        {
            OrderContext order = new OrderContext(this);
            foreach (string identifier in identifiers)
            {
                byte[] token = new byte[16];
                _Random.NextBytes(token);
                order.Authz.Add(new AuthorizationContext(identifier.ToLowerInvariant(),
                    new ChallengeContext(this, account, identifier.ToLowerInvariant(), EcKey.Base64Url(token))));
            }
            return order;
        }

        /// <summary>
        /// Valide le défi si l'enregistrement TXT _acme-challenge du domaine porte l'empreinte attendue du jeton et de la clé du compte.
        /// </summary>
        internal Challenge Validate(ChallengeContext challenge)
        {
            string record = "_acme-challenge." + challenge.Identifier;
            if (challenge.Status == ChallengeStatus.Pending)
            {
                string published;
                // Reads the in-memory DnsTxtRecords instead of querying public DNS as Let's
                // Encrypt does, and sets Valid or Invalid at once rather than going through an
                // asynchronous processing state.
                DnsTxtRecords.TryGetValue(record, out published);
                challenge.Status = published == challenge.Account.Key.DnsTxt(challenge.Token) ? ChallengeStatus.Valid : ChallengeStatus.Invalid;
            }
            return new Challenge
            {
                Status = challenge.Status,
                Error = challenge.Status == ChallengeStatus.Invalid ? new AcmeError { Detail = "enregistrement TXT " + record + " absent ou incorrect" } : null
            };
        }

        /// <summary>
        /// Délivre le certificat demandé (CSR signée, domaines de la commande tous validés), au seul nom du domaine.
        /// </summary>
        internal CertificateChain Finalize(OrderContext order, byte[] csrDer)
        {
            Pkcs10CertificationRequest csr = new Pkcs10CertificationRequest(csrDer);
            if (!csr.Verify())
                throw new InvalidOperationException("signature de la demande de certificat invalide");
            if (order.Authz.Any(a => a.DnsChallenge.Status != ChallengeStatus.Valid))
                throw new InvalidOperationException("la commande n'est pas autorisée");
            IList<string> names = csr.GetCertificationRequestInfo().Subject.GetValueList(X509Name.CN);
            // This stub demands exactly one CN in the CSR subject, matching an order identifier,
            // while Let's Encrypt also accepts requests whose names come only from the subject
            // alternative names.
            if (names.Count != 1 || !order.Authz.Any(a => a.Identifier == names[0].ToLowerInvariant()))
                throw new InvalidOperationException("le nom demandé ne fait pas partie de la commande");

            X509V3CertificateGenerator leaf = NewCertificate(_CaCertificate.SubjectDN, new X509Name("CN=" + names[0]), csr.GetPublicKey(), 90);
            leaf.AddExtension(X509Extensions.SubjectAlternativeName, false,
                new GeneralNames(order.Authz.Select(a => new GeneralName(GeneralName.DnsName, a.Identifier)).ToArray()));
            leaf.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            return new CertificateChain(leaf.Generate(new Asn1SignatureFactory("SHA256withECDSA", _CaKey.Private, _Random)), _CaCertificate);
        }

        private X509V3CertificateGenerator NewCertificate(X509Name issuer, X509Name subject, AsymmetricKeyParameter publicKey, int days)
        {
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, _Random).Add(BigInteger.One));
            generator.SetIssuerDN(issuer);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(days));
            generator.SetPublicKey(publicKey);
            return generator;
        }
    }
}
