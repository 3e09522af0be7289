/*
 * Checks the licence library end to end on temporary files. A licence saved and signed with one
 * RSA key reads back as authenticated with that key, and stops authenticating under another key or
 * once its text changes. With no maker key set, nothing authenticates and signing without a key
 * throws. The token collection refuses a foreign token, purges expired tokens and counts tokens by
 * kind and state. V2 rights survive a JSON round trip and merge with +.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using IOLicence;
using IOLicence.Distribution;
using IOLicence.V2;
using Xunit;
using Licence = IOLicence.IOLicence;
using RightsV2 = IOLicence.V2.Rights;

namespace Vega.Tests
{
    public class IOLicenceTests
    {
        /// <summary>
        /// Saves the licence to a fresh temp file and then signs that file in place, so the
        /// signature covers the content exactly as written. Signing before the save would cover
        /// nothing.
        /// </summary>
        private static string SaveSigned(Licence data, RSACryptoServiceProvider key)
        {
            string file = Path.GetTempFileName();
            new DistributionFile<Licence>(data).Save(file);
            DistributionSignature.Sign(file, key);
            return file;
        }

        /// <summary>
        /// The stream is disposed as soon as the import returns, which lets the test rewrite the
        /// same file afterwards.
        /// </summary>
        private static DistributionFile<Licence> Read(string file, RSACryptoServiceProvider publicKey)
        {
            using (Stream st = File.OpenRead(file))
                return DistributionFile<Licence>.ImportFromXml(st, publicKey);
        }

        [Fact]
        public void SignedFileAuthenticatesOnlyWithItsKeyAndUntouched()
        {
            // Two independent keys: a file signed with key must not verify under other.
            RSACryptoServiceProvider key = new RSACryptoServiceProvider(1024);
            RSACryptoServiceProvider other = new RSACryptoServiceProvider(1024);
            string file = SaveSigned(new Licence { LicenceID = "L-42" }, key);

            DistributionFile<Licence> read = Read(file, key);
            Assert.True(read.IsAuthentified);
            Assert.Equal("L-42", read.Data.LicenceID);
            Assert.False(Read(file, other).IsAuthentified);

            // Editing the signed text still gives a readable licence (L-43) that is no longer
            // authenticated, so readers must check IsAuthentified and not just Data.
            File.WriteAllText(file, File.ReadAllText(file).Replace("L-42", "L-43"));
            DistributionFile<Licence> tampered = Read(file, key);
            Assert.False(tampered.IsAuthentified);
            Assert.Equal("L-43", tampered.Data.LicenceID);
        }

        [Fact]
        public void WithoutTheMakersKeyNoLicenceAuthenticates()
        {
            // Precondition: both static maker keys are null here. The standard-archive import
            // therefore cannot authenticate, and the key-less Sign throws ArgumentException.
            Assert.Null(Licence.VEGAPrivateKey);
            Assert.Null(Licence.VEGAPublicKey);
            string file = SaveSigned(new Licence { LicenceID = "L-42" }, new RSACryptoServiceProvider(1024));
            Assert.False(DistributionFile<Licence>.ImportFromStdAuthArchiveXml(file).IsAuthentified);
            Assert.Throws<ArgumentException>(() => DistributionSignature.Sign(file));
        }

        /// <summary>
        /// The expiry is relative to now, so a negative day count gives a token that has already
        /// expired.
        /// </summary>
        private static OriginalToken NewToken(string uid, string licence, TokenKind kind, int days)
        {
            return new OriginalToken { Uid = uid, LicenceID = licence, Kind = kind, DateExpire = DateTime.Now.AddDays(days) };
        }

        [Fact]
        public void TokensCollectionRefusesPurgesAndCounts()
        {
            Licence licence = new Licence { LicenceID = "L-1" };
            licence.OriginalTokens.Add(NewToken("a", "L-1", TokenKind.Caisse, 10));
            licence.OriginalTokens.Add(NewToken("b", "L-1", TokenKind.Caisse, -1));
            licence.OriginalTokens.Add(NewToken("c", "L-1", TokenKind.CloseSurface, 10));
            TokensCollection tokens = new TokensCollection(licence);
            // One Token is built per original; the count of 3 still includes the expired b.
            tokens.CreateFromOriginals();
            Assert.Equal(3, tokens.Count);

            // Assert.Throws matches the exact type, so the refusal of a token from licence L-2
            // must be a plain Exception.
            Assert.Throws<Exception>(() => tokens.Add(new Token(NewToken("x", "L-2", TokenKind.Caisse, 10))));

            // The purge returns the tokens it removed; only b (expired a day ago) qualifies.
            Token[] expired = tokens.PurgeExpiredTokens();
            Assert.Equal("b", Assert.Single(expired).OriginalToken.Uid);
            Assert.False(tokens.Contains("b"));

            tokens["c"].State = TokenState.Used;
            // The state argument is a flag mask. After b is purged and c is used, Available gives
            // Caisse 1 (a) and CloseSurface 0; Available|Used gives CloseSurface 1 (c).
            Assert.Equal(1, tokens.NbTokens(TokenState.Available)[TokenKind.Caisse]);
            Assert.Equal(0, tokens.NbTokens(TokenState.Available)[TokenKind.CloseSurface]);
            Assert.Equal(1, tokens.NbTokens(TokenState.Available | TokenState.Used)[TokenKind.CloseSurface]);
        }

        [Fact]
        public void RightsV2RoundTripAndCompare()
        {
            RightsV2 ro = new RightsV2();
            ro[Right.Connected] = Permission.RO;
            RightsV2 back = RightsV2.FromJSON(ro.ToJSON());
            Assert.Equal(Permission.RO, back[Right.Connected]);
            // The JSON carries the permission as the quoted string "ro".
            Assert.Contains("\"ro\"", ro.ToJSON());

            RightsV2 rw = new RightsV2();
            rw[Right.Connected] = Permission.RW;
            rw[Right.AppAccess] = Permission.RO;
            // + keeps the higher permission per right: Connected RO + RW gives RW, and AppAccess,
            // present only in rw, stays RO.
            RightsV2 sum = ro + rw;
            Assert.Equal(Permission.RW, sum[Right.Connected]);
            Assert.True(sum.Contains(Right.AppAccess, Permission.RO));
            Assert.False(sum.Contains(Right.AppAccess, Permission.RW));
            Assert.True(sum.ContainsAll(rw));
            // ro lacks AppAccess and holds only RO on Connected, so it does not contain rw; a null
            // argument counts as contained.
            Assert.False(ro.ContainsAll(rw));
            Assert.True(ro.ContainsAll(null));
        }
    }
}
