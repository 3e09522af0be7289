/*
 * Tests the embedded HTTP server over real loopback sockets. xUnit builds a new instance for each
 * test, so every test gets its own TestServer. The server is bound to a port found by briefly
 * opening a listener on port 0. Each test also gets a temporary directory for temporary files and
 * certificates, and a log callback that gathers messages into _LogLines; Dispose stops the server
 * and deletes the directory. TestServer forwards its page, authorization and DNS-01 hooks to
 * delegates that each test replaces. Client writes raw HTTP/1.1 on one kept-open TCP or TLS stream
 * and parses the replies itself, so tests see status codes, chunking, compression and connection
 * closing as the server sent them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Certes.Acme;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using EmbeddedHttpServer.Utils;
using logger;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Vega.Tests
{
    public class HttpServerTests : IDisposable
    {
        /// <summary>
        /// Hôte de test : page dynamique, identifiants acceptés et publication DNS-01 au choix du test.
        /// </summary>
        private class TestServer : HttpServer
        {
            /// <summary>
            /// Defaults: an empty page, credentials that reject everyone, and a DNS-01 hook that
            /// does nothing.
            /// </summary>
            public Action<HttpResponse> Page = r => { };
            public Func<string, string, bool> Credentials = (user, password) => false;
            public Action<string> Dns01 = txt => { };

            public TestServer(ULog logs) : base("test", logs) { }
            public override void OnRequest(HttpResponse response) { Page(response); }
            protected override bool OnRequestAuthorization(HttpResponse response, string user, string password) { return Credentials(user, password); }
            protected override void OnDns01Validation(string dnsChallenge) { Dns01(dnsChallenge); }
        }

        private class Reply
        {
            public int Code;
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;
            /// <summary>
            /// Text decodes the body as UTF-8 after Read has removed chunking and gzip.
            /// </summary>
            public string Text { get { return Encoding.UTF8.GetString(Body); } }
        }

        /// <summary>
        /// Client HTTP/1.1 brut sur une connexion gardée ouverte.
        /// </summary>
        private sealed class Client : IDisposable
        {
            private readonly TcpClient _Tcp;
            private readonly Stream _Stream;
            private readonly int _Port;

            public Client(int port, Func<Stream, Stream> wrap = null)
            {
                _Port = port;
                // The five-second receive timeout makes a missing reply fail the read instead of
                // hanging the test.
                _Tcp = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
                // wrap lets a test put TLS between the socket and the buffer. Because writes are
                // buffered, Raw must Flush after each request.
                _Stream = new BufferedStream(wrap == null ? _Tcp.GetStream() : wrap(_Tcp.GetStream()));
            }

            public void Write(string method, string path, params string[] headers)
            {
                // Builds the request line, a Host header, each extra header followed by CRLF, and
                // the blank line that ends the headers; it never sends a body.
                Raw(method + " " + path + " HTTP/1.1\r\nHost: localhost:" + _Port + "\r\n" + string.Concat(headers.Select(h => h + "\r\n")) + "\r\n");
            }

            public void Raw(string text)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                _Stream.Write(bytes, 0, bytes.Length);
                _Stream.Flush();
            }

            public Reply Send(string method, string path, params string[] headers)
            {
                Write(method, path, headers);
                // A HEAD reply carries headers such as Content-Length but no body, so Read is told
                // not to wait for one.
                return Read(method == "HEAD");
            }

            /// <summary>
            /// Lit une réponse (corps dé-chunké et décompressé) ; null si le serveur a fermé la connexion.
            /// </summary>
            public Reply Read(bool head = false)
            {
                string status = ReadLine();
                if (status == null)
                    return null;
                // The code is the second space-separated token, so "HTTP/1.1 206 Partial Content"
                // gives 206.
                Reply reply = new Reply { Code = int.Parse(status.Split(' ')[1]) };
                for (string line = ReadLine(); line != ""; line = ReadLine())
                    reply.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                MemoryStream body = new MemoryStream();
                string length;
                // HEAD replies and 304 replies have no body, so nothing is read for them.
                if (head || reply.Code == 304)
                {
                }
                else if (reply.Headers.ContainsKey("Transfer-Encoding"))
                {
                    // Each chunk size line is hexadecimal ("1a" is 26 bytes). The ReadLine in the
                    // loop step consumes the CRLF after each chunk, the zero-size line ends the
                    // loop, and the final ReadLine consumes the blank line after it.
                    for (int size; (size = Convert.ToInt32(ReadLine(), 16)) > 0; ReadLine())
                        Copy(body, size);
                    ReadLine();
                }
                else if (reply.Headers.TryGetValue("Content-Length", out length))
                    Copy(body, int.Parse(length));
                else
                    _Stream.CopyTo(body);
                reply.Body = body.ToArray();
                // Any Content-Encoding is taken as gzip, which is the only encoding these tests
                // ask for.
                if (reply.Headers.ContainsKey("Content-Encoding"))
                {
                    MemoryStream plain = new MemoryStream();
                    using (GZipStream gz = new GZipStream(new MemoryStream(reply.Body), CompressionMode.Decompress))
                        gz.CopyTo(plain);
                    reply.Body = plain.ToArray();
                }
                return reply;
            }

            private string ReadLine()
            {
                StringBuilder line = new StringBuilder();
                // Reads byte by byte, so nothing beyond the line is consumed. Each byte becomes
                // one char, a trailing CR is dropped, and a stream that ends before the newline
                // returns null, even after part of a line.
                for (int b = _Stream.ReadByte(); b != '\n'; b = _Stream.ReadByte())
                {
                    if (b < 0)
                        return null;
                    line.Append((char)b);
                }
                return line.ToString().TrimEnd('\r');
            }

            /// <summary>
            /// Lit et compte les octets restants jusqu'à la fermeture de la connexion.
            /// </summary>
            public long Drain()
            {
                // The count is a long so a body larger than 2 GB can be measured; reading stops
                // when Read returns 0 at close.
                byte[] buffer = new byte[1 << 16];
                long count = 0;
                for (int rd; (rd = _Stream.Read(buffer, 0, buffer.Length)) > 0; count += rd) { }
                return count;
            }

            private void Copy(Stream to, int count)
            {
                // Loops because Read may return fewer bytes than asked for, and throws if the
                // connection ends before count bytes have arrived.
                byte[] buffer = new byte[count];
                for (int read = 0, rd; read < count; read += rd)
                {
                    if ((rd = _Stream.Read(buffer, read, count - read)) <= 0)
                        throw new EndOfStreamException();
                }
                to.Write(buffer, 0, count);
            }

            public void Dispose()
            {
                // Closing the TcpClient also closes its network stream, which ends the connection
                // as seen by the server.
                _Tcp.Close();
            }
        }

        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "vega-http-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _LogLines = new List<string>();
        private readonly TestServer _Server;
        private readonly int _Port;

        public HttpServerTests()
        {
            Directory.CreateDirectory(_Dir);
            // The list is locked both here and where the test reads it, because the callback runs
            // wherever the server logs.
            ULogSystem logSystem = new ULogSystem { LogsCallback = line => { lock (_LogLines) _LogLines.Add(line.Message); } };
            _Server = new TestServer(new ULog("test", logSystem));
            // Binding to port 0 lets the OS choose a free port; it is noted and the probe released
            // so the server can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Only one non-SSL loopback binding is set by default. Resized images use TmpPath for
            // their temporary files, and certificates are looked up under "certs".
            _Server.Configuration = new HttpConfig
            {
                BindAddresses = new[] { new ListenAddressDirective(IPAddress.Loopback, _Port, false) },
                MaxConcurrentRequests = 4,
                TmpPath = _Dir,
                SSLCertsStorePath = Path.Combine(_Dir, "certs")
            };
        }

        public void Dispose()
        {
            _Server.Stop(false);
            // An IOException during the delete is ignored, so cleanup does not fail the test.
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        private string AddTextFile(string path, string content)
        {
            string file = Path.Combine(_Dir, path);
            // Creates any parent folders the relative path needs and returns the full path for
            // resource registration.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        private static string Basic(string user, string password)
        {
            // Base64 of "user:password" in ASCII; "alice:secret" becomes "YWxcN1T6w3LerkR7".
            return "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
        }

        [Fact]
        public void UtilsLeaveTheStreamOpenAndFetchWithoutCreator()
        {
            MemoryStream stream = new MemoryStream();
            using (NonClosableStreamWriter writer = new NonClosableStreamWriter(stream))
                writer.Write("abc");
            // The writer's disposal must leave the MemoryStream open: its length is still readable
            // and equals the three written bytes.
            Assert.Equal(3, stream.Length);
            Assert.Null(new TemporaryBasedCache<string, string>().Fetch("absente"));
        }

        [Fact]
        public void StartsOnItsConfiguredPortAndStops()
        {
            _Server.Page = r => r.Write("ok");
            _Server.Start(false);
            Assert.Equal(_Port, _Server.CurrentlyListenOn.Single().Port);
            using (Client idle = new Client(_Port))
            {
                Assert.Equal("ok", idle.Send("GET", "/").Text);
                // Stopping drops even an idle kept-alive connection (Read sees the close) and
                // releases the port, so a new connect is refused.
                _Server.Stop();
                Assert.Null(idle.Read());
            }
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", _Port));
        }

        [Fact]
        public void ServesStaticResources()
        {
            AddTextFile("site/docs/a.txt", "0123456789abcdefghij");
            _Server.AddResourcesFromDisk("/site", Path.Combine(_Dir, "site"));
            MemoryStream png = new MemoryStream();
            using (Bitmap bmp = new Bitmap(200, 100))
                bmp.Save(png, ImageFormat.Png);
            _Server.AddResource(new HttpResourceFromStream("/img.png", null, () => new MemoryStream(png.ToArray())));
            _Server.Start(false);

            using (Client c = new Client(_Port))
            {
                Reply js = c.Send("GET", "/core/resources/jquery-2.js");
                Assert.Equal(200, js.Code);
                Assert.StartsWith("/*! jQuery v2.1.0", js.Text);
                // Sending the ETag back gives 304; asking for gzip gives a compressed body that
                // decodes to the same script.
                Assert.Equal(304, c.Send("GET", "/core/resources/jquery-2.js", "If-None-Match: " + js.Headers["ETag"]).Code);
                Reply zipped = c.Send("GET", "/core/resources/jquery-2.js", "Accept-Encoding: gzip");
                Assert.Equal("gzip", zipped.Headers["Content-Encoding"]);
                Assert.Equal(js.Text, zipped.Text);

                // On the 20-byte file, bytes 2 to 5 inclusive are "2345", reported as "bytes
                // 2-5/20". A start at 30, past the end, gives 416.
                Reply part = c.Send("GET", "/site/docs/a.txt", "Range: bytes=2-5");
                Assert.Equal(206, part.Code);
                Assert.Equal("bytes 2-5/20", part.Headers["Content-Range"]);
                Assert.Equal("2345", part.Text);
                Assert.Equal(416, c.Send("GET", "/site/docs/a.txt", "Range: bytes=30-").Code);
                Reply head = c.Send("HEAD", "/site/docs/a.txt");
                Assert.Equal("20", head.Headers["Content-Length"]);
                Assert.Empty(head.Body);

                Assert.Equal(404, c.Send("GET", "/site/absent.txt").Code);
                Assert.Equal(404, c.Send("GET", "/core/resources/jquery-ui-1.js").Code); // enregistrée, absente de l'assemblage
                // The 200x100 image asked for at size 64 keeps its proportions: the longer side
                // becomes 64 and the other 32.
                using (Image small = Image.FromStream(new MemoryStream(c.Send("GET", "/img.png?size=64").Body)))
                    Assert.Equal(new Size(64, 32), small.Size);
            }
        }

        [Fact]
        public void AResizedImageBeingBuiltIsServedOnceComplete()
        {
            MemoryStream png = new MemoryStream();
            using (Bitmap bmp = new Bitmap(1200, 1200))
                bmp.Save(png, ImageFormat.Png);
            _Server.AddResource(new HttpResourceFromStream("/img.png", null, () => new MemoryStream(png.ToArray())));
            _Server.Start(false);
            // Each request uses its own connection, so the two can run at the same time.
            Func<Reply> get = () => { using (Client c = new Client(_Port)) return c.Send("GET", "/img.png?size=1024"); };
            Task<Reply> first = Task.Run(get);
            // Waits up to five seconds for a temporary file in _Dir, a sign that the first resize
            // is under way. The second request is then made while it is being built.
            SpinWait.SpinUntil(() => Directory.GetFiles(_Dir, "embeddedhttpServerTmpFile-*").Length > 0, 5000);
            // Both the request made during the build and the first one must receive a complete
            // 1024x1024 image.
            foreach (Reply reply in new[] { get(), first.Result })
                using (Image img = Image.FromStream(new MemoryStream(reply.Body)))
                    Assert.Equal(new Size(1024, 1024), img.Size);
        }

        [Fact]
        public void DynamicPageIsChunkedOnAKeptAliveConnection()
        {
            _Server.Page = r => r.Write("page {0}", r.Request.URI.AbsolutePath);
            _Server.Start(false);
            using (Client c = new Client(_Port))
            {
                Reply first = c.Send("GET", "/un");
                // A dynamic page has no known length, so it is sent chunked. The second request on
                // the same socket shows that the connection stays open.
                Assert.Equal("chunked", first.Headers["Transfer-Encoding"]);
                Assert.Equal("page /un", first.Text);
                Assert.Equal("page /deux", c.Send("GET", "/deux").Text);
            }
        }

        [Fact]
        public void SessionCookieLeadsTheNextRequestToItsSession()
        {
            _Server.SetSessionManager(new HttpSessionsManager());
            _Server.Page = r =>
            {
                if (r.Request.Session != null)
                    r.Write(r.Request.Session.ID);
                else
                    _Server.SessionsManager.RegisterSession(new HttpSession(), r);
            };
            _Server.Start(false);
            using (Client c = new Client(_Port))
            {
                string cookie = c.Send("GET", "/").Headers["Set-Cookie"];
                Assert.StartsWith("SESSION_ID=", cookie);
                // The id is the cookie value before the first ';'. It is sent back among other
                // cookies to check that SESSION_ID is picked out of the list.
                string id = cookie.Split(';')[0].Substring("SESSION_ID=".Length);
                Assert.Equal(id, c.Send("GET", "/", "Cookie: autre=1; SESSION_ID=" + id).Text);
            }
        }

        [Fact]
        public void BasicAuthAndBannedAddress()
        {
            _Server.Credentials = (user, password) => user == "alice" && password == "secret";
            _Server.Page = r =>
            {
                if (r.Request.AuthenticatedUser == null)
                    r.AskAuthentication();
                else
                    r.Write("bonjour " + r.Request.AuthenticatedUser);
            };
            _Server.Start(false);
            using (Client c = new Client(_Port))
            {
                Reply challenge = c.Send("GET", "/");
                Assert.Equal(401, challenge.Code);
                Assert.StartsWith("Basic realm=", challenge.Headers["WWW-Authenticate"]);
                Assert.Equal(401, c.Send("GET", "/", Basic("alice", "faux")).Code);
                Assert.Equal("bonjour alice", c.Send("GET", "/", Basic("alice", "secret")).Text);

                // The pause lets the server go back to waiting on this kept-alive connection
                // before the ban is applied.
                Thread.Sleep(200); // le serveur repasse en attente de la requête suivante
                _Server.BanIP(IPAddress.Parse("127.0.0.1"), TimeSpan.FromMinutes(1));
                Assert.Null(c.Read()); // sa connexion en attente est coupée
            }
            using (Client banned = new Client(_Port))
                Assert.Null(banned.Read());
            _Server.UnbanIP(IPAddress.Loopback);
            using (Client c = new Client(_Port))
                Assert.Equal(401, c.Send("GET", "/").Code);
        }

        [Fact]
        public void SslRedirectKeepsThePasswordOutOfTheUrl()
        {
            // The second binding is SSL on port 0; CurrentlyListenOn reports the port actually
            // chosen.
            _Server.Configuration.BindAddresses = new[] { _Server.Configuration.BindAddresses[0], new ListenAddressDirective(IPAddress.Loopback, 0, true) };
            _Server.Page = r => r.DoSSLRedirect();
            _Server.Start(false);
            int ssl = _Server.CurrentlyListenOn.Single(l => l.SSL).Port;
            using (Client c = new Client(_Port))
                Assert.Equal("https://alice@localhost:" + ssl + "/page", c.Send("GET", "/page", Basic("alice", "secret")).Headers["Location"]);
        }

        [Fact]
        public void ServesHttpsWithTheLoadedPfx()
        {
            // Builds a self-signed RSA 2048 certificate for CN=localhost, valid from yesterday for
            // thirty days, and saves it with an empty password as localhost.pfx in the server's
            // certificate store folder.
            SecureRandom random = new SecureRandom();
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(new X509Name("CN=localhost"));
            generator.SetSubjectDN(new X509Name("CN=localhost"));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(pair.Public);
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("localhost", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(generator.Generate(new Asn1SignatureFactory("SHA256withRSA", pair.Private, random))) });
            Directory.CreateDirectory(_Server.Configuration.SSLCertsStorePath);
            using (FileStream pfx = File.Create(Path.Combine(_Server.Configuration.SSLCertsStorePath, "localhost.pfx")))
                store.Save(pfx, new char[0], random);

            // LoadCertificate with false loads the pfx that was just written; the only binding is
            // then switched to SSL on the test port.
            Assert.True(_Server.LoadCertificate("localhost", false));
            Assert.True(_Server.HaveCertificateFor("localhost"));
            _Server.Configuration.BindAddresses = new[] { new ListenAddressDirective(IPAddress.Loopback, _Port, true) };
            _Server.Page = r => r.Write(r.Request.IsSSL ? "https" : "http");
            _Server.Start(false);
            string thumbprint = null;
            Func<Stream, Stream> tls = ns =>
            {
                // The validation callback accepts any certificate but records its thumbprint, so
                // the test can check that the server presented the loaded one.
                SslStream ssl = new SslStream(ns, false, (s, cert, chain, errors) => { thumbprint = new X509Certificate2(cert).Thumbprint; return true; });
                ssl.AuthenticateAsClient("localhost");
                return ssl;
            };
            using (Client c = new Client(_Port, tls))
                Assert.Equal("https", c.Send("GET", "/").Text);
            Assert.Equal(_Server.SSLCertificate.Thumbprint, thumbprint);
        }

        [Fact]
        public void AcmeGivesACertificateAfterTheDns01Hook()
        {
            bool published = false;
            _Server.Dns01 = txt =>
            {
                // The hook stores the challenge text under "_acme-challenge.acme.test" in the
                // records of AcmeAuthority.For(WellKnownServers.LetsEncryptV2) and notes that it
                // ran.
                AcmeAuthority.For(WellKnownServers.LetsEncryptV2).DnsTxtRecords["_acme-challenge.acme.test"] = txt;
                published = true;
            };
            string file = Path.Combine(_Dir, "le", "acme.test.pfx");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // LoadCertificate(…, true) est proscrit dans les tests : on appelle directement son étape de génération
            MethodInfo generate = typeof(HttpServer).GetMethod("LetsEncryptGenerate", BindingFlags.Instance | BindingFlags.NonPublic);
            // The private step is reached by reflection with the domain, the target pfx path and
            // false; Result blocks until its task ends.
            X509Certificate2 cert = ((Task<X509Certificate2>)generate.Invoke(_Server, new object[] { "acme.test", file, false })).Result;

            Assert.True(published);
            Assert.Equal("CN=acme.test", cert.Subject);
            Assert.Equal("CN=Autorite ACME locale", cert.Issuer);
            // Besides the certificate, the step must have written an "account" file in the same
            // "le" folder.
            Assert.True(File.Exists(Path.Combine(_Dir, "le", "account")));
        }

        [Fact]
        public void UpnpWithoutRouterReportsNoneAndKeepsServing()
        {
            // With no UPnP router present the server must still serve requests, and the log must
            // contain a line starting with "aucun routeur UPnP trouvé".
            _Server.SetUPNPAutoConfig(false, "vega");
            _Server.Page = r => r.Write("ok");
            _Server.Start(false);
            using (Client c = new Client(_Port))
                Assert.Equal("ok", c.Send("GET", "/").Text);
            _Server.Stop();
            lock (_LogLines)
                Assert.Contains(_LogLines, line => line.StartsWith("aucun routeur UPnP trouvé"));
        }

        [Fact]
        public void RangesPastTheEndAndSeveralRanges()
        {
            _Server.AddResource(new HttpResourceFromFile("/a.txt", AddTextFile("a.txt", "0123456789abcdefghij")));
            _Server.Start(false);
            using (Client c = new Client(_Port))
            {
                // Any range that starts past the 20-byte end gives 416, even when another range in
                // the same request would be valid.
                Assert.Equal(416, c.Send("GET", "/a.txt", "Range: bytes=30-40").Code);
                Assert.Equal(416, c.Send("GET", "/a.txt", "Range: bytes=0-1,30-40").Code);
                Reply multi = c.Send("GET", "/a.txt", "Range: bytes=0-1,4-5");
                Assert.Equal(206, multi.Code);
                // The boundary is the text after '=' in the multipart Content-Type; the expected
                // body has one part per range and a closing "--" boundary.
                string b = multi.Headers["Content-Type"].Split('=')[1];
                string type = "Content-Type: text/plain; charset=utf-8\r\n";
                Assert.Equal("\r\n--" + b + "\r\n" + type + "Content-Range: bytes 0-1/20\r\n\r\n01" + "\r\n--" + b + "\r\n" + type + "Content-Range: bytes 4-5/20\r\n\r\n45" + "\r\n--" + b + "--\r\n", multi.Text);
            }
        }

        [Fact]
        public void ARangeOfMoreThan2GBStopsAtItsEnd()
        {
            // end is 2^31 + 10 = 2147483658, beyond int.MaxValue (2147483647), so the range must
            // be handled as a 64-bit value. The file is extended without writing data.
            long end = (1L << 31) + 10;
            using (FileStream big = File.Create(Path.Combine(_Dir, "gros.bin")))
                big.SetLength(end + 100); // fichier creux
            _Server.AddResource(new HttpResourceFromFile("/gros.bin", Path.Combine(_Dir, "gros.bin")));
            _Server.Start(false);
            using (Client c = new Client(_Port))
            {
                c.Write("GET", "/gros.bin", "Range: bytes=0-" + end, "Connection: close");
                // Read(true) parses only the headers and leaves the body on the socket; with
                // Connection: close, Drain must count end + 1 = 2147483659 bytes, because the
                // range is inclusive.
                Assert.Equal(206, c.Read(true).Code);
                Assert.Equal(end + 1, c.Drain());
            }
        }

        [Fact]
        public void IfModifiedSinceGivesNotModifiedForTheSameDateOnly()
        {
            _Server.AddResource(new HttpResourceFromFile("/a.txt", AddTextFile("a.txt", "abc")));
            _Server.Start(false);
            using (Client c = new Client(_Port))
            {
                string lastModified = c.Send("GET", "/a.txt").Headers["Last-Modified"];
                Assert.Equal(304, c.Send("GET", "/a.txt", "If-Modified-Since: " + lastModified).Code);
                // The date one day earlier is formatted with "r" (RFC 1123) and gives 200, so 304
                // is returned only for an exactly matching date.
                Assert.Equal(200, c.Send("GET", "/a.txt", "If-Modified-Since: " + DateTime.Parse(lastModified).AddDays(-1).ToUniversalTime().ToString("r")).Code);
            }
        }

        [Fact]
        public void ErrorsBecomeErrorPages()
        {
            _Server.Page = r =>
            {
                if (r.Request.URI.AbsolutePath == "/absent")
                    throw new FileNotFoundException("absent");
                if (r.Request.URI.AbsolutePath == "/interdit")
                    throw new HttpErrorException(HttpStatusCode.Forbidden);
                // Output written to a buffered response before the exception must not reach the
                // client; the 500 page carries the exception's message instead.
                r.BufferedResponse();
                r.Write("partiel");
                throw new InvalidOperationException("panne");
            };
            _Server.Start(false);
            using (Client c = new Client(_Port))
            {
                // FileNotFoundException is mapped to 404 and HttpErrorException to its own status
                // (403 here).
                Assert.Equal(404, c.Send("GET", "/absent").Code);
                Assert.Equal(403, c.Send("GET", "/interdit").Code);
                Reply crash = c.Send("GET", "/panne");
                Assert.Equal(500, crash.Code);
                Assert.Contains("panne", crash.Text);
                Assert.DoesNotContain("partiel", crash.Text);
            }
        }

        [Fact]
        public void ConnectionIsKeptOrClosedAsTheClientAsks()
        {
            _Server.Page = r => r.Write("ok");
            _Server.Start(false);
            using (Client c = new Client(_Port))
            {
                // The 5-byte POST body must be consumed in full, or the next GET on the same
                // socket would be misread.
                c.Raw("POST / HTTP/1.1\r\nHost: localhost\r\nContent-Length: 5\r\n\r\nabcde");
                Assert.Equal("ok", c.Read().Text);
                Assert.Equal("ok", c.Send("GET", "/").Text);
                // Connection: close is echoed back and the server then closes, so the next Read
                // returns null.
                Assert.Equal("close", c.Send("GET", "/", "Connection: close").Headers["Connection"]);
                Assert.Null(c.Read());
            }
            using (Client c = new Client(_Port))
            {
                // An HTTP/1.0 request with no keep-alive header is answered and then closed.
                c.Raw("GET / HTTP/1.0\r\n\r\n");
                Assert.Equal("ok", c.Read().Text);
                Assert.Null(c.Read());
            }
        }

        [Fact]
        public void AWaitingConnectionIsServedOnceASlotIsFree()
        {
            _Server.Configuration.MaxConcurrentRequests = 1;
            _Server.Page = r => r.Write("ok");
            _Server.Start(false);
            // Starting the server twice, and restarting it after a stop, must still enforce the
            // limit of one request at a time, even after a connection from the previous run
            // closes.
            _Server.Start(false); // un second démarrage garde la limite…
            Client old = new Client(_Port);
            Assert.Equal("ok", old.Send("GET", "/").Text);
            _Server.Stop(false);
            _Server.Start(false); // … même quand une connexion du précédent se ferme ensuite
            old.Dispose();
            // Gives the server time to handle the old connection's close before new clients
            // arrive.
            Thread.Sleep(200);
            // first keeps its connection alive and holds the single slot.
            Client first = new Client(_Port);
            Assert.Equal("ok", first.Send("GET", "/").Text);
            using (Client second = new Client(_Port))
            {
                second.Write("GET", "/");
                Task<Reply> reply = Task.Run(() => second.Read());
                // second gets no reply within 300 ms while first is open; disposing first frees
                // the slot and second is then served.
                Assert.False(reply.Wait(300));
                first.Dispose();
                Assert.Equal("ok", reply.Result.Text);
            }
        }
    }
}
