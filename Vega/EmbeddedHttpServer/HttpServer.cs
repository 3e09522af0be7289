/*
 * Runs an embedded HTTP server. It binds TCP listeners from the configured addresses, hands each
 * accepted connection to one slot from a fixed pool sized by the configuration, and keeps a table
 * of static resources keyed by URL path. It can also load a single default SSL certificate from
 * the certificate store, or obtain one from Let's Encrypt through the Certes ACME client using a
 * DNS-01 challenge. The slot pool is shared between the accept callbacks, SetFree, Stop and BanIP,
 * all guarded by a lock on the free-slot queue, while Start and Stop are serialized by their own
 * lock. The configuration must be set before Start, since Start reads the bind addresses and pool
 * size once. Subclasses plug in through virtual hooks: OnDns01Validation must publish the TXT
 * value before validation is polled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Serialization;

using Certes;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Utils;
using EmbeddedHttpServer.Exceptions;
using logger;

using ICSharpCode.SharpZipLib.Zip;
using System.Threading.Tasks;

namespace EmbeddedHttpServer
{
	/// <summary>
	/// Server host; one instance owns its listeners, slot pool, resource table, ban list and
	/// default certificate, and is driven by Start and Stop.
	/// </summary>
	public class HttpServer
    {
        /// <summary>
        /// Holds the fixed values used for a Let's Encrypt request: the mail address registers a
        /// new ACME account and the other fields fill the certificate signing request.
        /// </summary>
        public class DCCAcmeResponse
        {
            public string adminMail = "admin@company.example";
            public string organization = "Sample Software";
            public string countryName = "FR";
            public string locality = "Paris";
            public string state = "Ile-de-France";
        }

        /// <summary>
        /// The only certificate this server holds; it is replaced through SetDefaultSSLCert, which
        /// LoadCertificate calls after a successful load.
        /// </summary>
        private X509Certificate2 _SSLCertificate = null;

        [XmlIgnore()]
        public X509Certificate2 SSLCertificate
        {
            get { return _SSLCertificate; }
        }

        /// <summary>
        /// With replaceIfExisting set to false, the certificate is stored only when none is held
        /// yet, so an existing one is kept.
        /// </summary>
        public void SetDefaultSSLCert(X509Certificate2 sslCert, bool replaceIfExisting = true)
        {
            if (replaceIfExisting || _SSLCertificate == null)
            {
                _SSLCertificate = sslCert;
            }
        }

        /// <summary>
        /// Checks only the single default certificate, and only for an exact subject of
        /// "cn=&lt;domain&gt;" after lowercasing both sides; a subject that also carries other
        /// attributes never matches.
        /// </summary>
        public bool HaveCertificateFor(string domain)
        {
            // Lowercased here and again on the subject, so "Example.ORG" matches a subject of
            // "CN=example.org".
            domain = domain.ToLower();
            X509Certificate2 cert = _SSLCertificate;
            if (cert == null) return false;
            return (cert.SubjectName.Name.ToLower() == "cn=" + domain);
        }

        
        /// <summary>
        /// Serializes LoadCertificate so that two callers cannot generate or renew the same
        /// certificate at the same time.
        /// </summary>
        object _SyncCertificateObj = new object();

        /// <summary>
        /// Returns null, instead of throwing, when the file is absent, cannot be read as a
        /// certificate, or belongs to another domain, so callers can move on to the next source.
        /// </summary>
        private X509Certificate2 LoadCertificateFromFile(string domain, string certFile)
        {
            if (!File.Exists(certFile)) return null;
            try
            {
                // Charge le certificat et contrôle s'il correspond bien au domaine demandé
                X509Certificate2 cert = new X509Certificate2(certFile);
                // Example: a subject of "CN=Example.org" becomes "cn=example.org" here and
                // "example.org" after the prefix is stripped, which then has to equal the already
                // lowercased domain.
                string certDomain = cert.SubjectName.Name.ToLower();
                if (certDomain.StartsWith("cn=")) certDomain = certDomain.Substring(3);
                // A certificate whose subject holds more than the CN, such as "cn=x, o=y", keeps
                // the extra text and is rejected.
                if (certDomain != domain) return null;
                return cert;
            }
            catch (Exception err)
            {
                // Load errors are logged as warnings and turned into null so that LoadCertificate
                // falls back to Let's Encrypt or reports the certificate as missing.
                Logs.Warning(err, "Impossible de charger le certificat contenu dans {0}", certFile);
                return null;
            }
        }

        /// <summary>
        /// Hook called with the TXT value that must be published in DNS before Let's Encrypt checks
        /// the domain; the base version does nothing, so DNS-01 validation can only succeed when a
        /// subclass publishes the record.
        /// </summary>
        protected virtual void OnDns01Validation(string dnsChallenge)
		{
		}

        /// <summary>
        /// Hook called after a newly generated certificate file has been written; isRenew tells
        /// whether it replaced one that was about to expire.
        /// </summary>
        protected virtual void OnCertificateGenerated(string certificateFile, bool isRenew)
		{
		}
        
        /// <summary>
        /// Charge un certificat à partir du chemin de stockage des certificats. Si celui-ci n'est pas trouvé et que useLE est activé, alors le système ira
        /// tenter de générer le certificat en se connectant à Let's Encrypt.
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="useLE"></param>
        /// <returns></returns>
        public bool LoadCertificate(string domain, bool useLE)
        {
            // A null, empty or blank domain returns false at once, without touching the store or
            // taking the lock.
            if (domain == null || domain.Trim() == "") return false;
            // Held for the whole search, including any Let's Encrypt round trip, so concurrent
            // callers wait for the first one to finish.
            lock (_SyncCertificateObj)
            {
                try
                {
                    // Lowercased once so that the file names and the subject comparison in
                    // LoadCertificateFromFile use the same form.
                    domain = domain.ToLower();
                    
                    // Creates the store folder on first use, so the later writes of the account
                    // and certificate files have a place to go.
                    if (!Directory.Exists(Configuration.SSLCertsStorePath)) Directory.CreateDirectory(Configuration.SSLCertsStorePath);
                    
                    //---------------------------------------
                    // Recherche d'un certificat personnalisé
                    string certFile = Path.Combine(Configuration.SSLCertsStorePath, domain + ".pfx");
                    
                    // A custom certificate at <store>/<domain>.pfx always takes precedence; the
                    // Let's Encrypt folder is only searched when this returns null.
                    X509Certificate2 cert = LoadCertificateFromFile(domain, certFile);

                    // Si le certificat personnalisé n'a pas été trouvé, et si on peut utiliser Let's Encrypt... alors on bosse !
                    if (cert == null && useLE)
                    {
                        //-------------------------------------------------
                        // Recherche d'un certificat Let's encrypt valide
                        string leCertPath = Path.Combine(Configuration.SSLCertsStorePath, "le");
                        // Let's Encrypt certificates and the ACME account file share the "le"
                        // sub-folder, apart from the custom certificates.
                        if (!Directory.Exists(leCertPath)) Directory.CreateDirectory(leCertPath);

                        // certFile is reassigned, so the log lines and the generated file below
                        // refer to the Let's Encrypt path.
                        certFile = Path.Combine(leCertPath, domain + ".pfx");
                        cert = LoadCertificateFromFile(domain, certFile);
                        
                        if (cert == null)
                        {
                            Logs.Info("Le certificat du domaine '{0}' n'est pas trouvé, génération...", domain);
                            // Blocks on the asynchronous generation; any failure comes back as an
                            // exception caught by the outer handler, so the method returns false.
                            cert = LetsEncryptGenerate(domain, certFile, false).Result;
                        }
                        else
                        {
                            // Si le certificat existe, on contrôle sa date de péremption (il doit toujours être valide au moins une semaine)
                            DateTime expirationDate = DateTime.Parse(cert.GetExpirationDateString());

                            // Renews once expiry is within seven days: a certificate expiring five
                            // days from now gives a threshold two days in the past, which is
                            // earlier than now, so renewal starts. Before renewing, the current
                            // certificate is set as default so that it keeps being used even if
                            // renewal throws.
                            if (expirationDate.AddDays(-7) < DateTime.UtcNow)
                            {
                                // Si la validité de ce certificat touche à sa fin, il faut générer un nouveau certificat. Le certificat actuel sera quand
                                // même renvoyé par cette fonction car il reste tout de même valable une semaine.
                                SetDefaultSSLCert(cert, true);
                                Logs.Info("Le certificat du domaine '{0}' expire le {1}, renouvellement...", domain, expirationDate.ToShortDateString());
                                // When renewal fails with an exception, the method returns false,
                                // but the certificate set as default just above stays in place.
                                cert = LetsEncryptGenerate(domain, certFile, true).Result;
                            }
                        }

                    }
                    // Si on cherche un certif perso, mais SSL n'est pas activé !
                    else if (cert == null && !useLE)
                    {
                        // Only a warning: with Let's Encrypt disabled, a missing custom
                        // certificate leaves the current default unchanged and the method returns
                        // false.
                        Logs.Warning("le certificat '{0}' est introuvable !", certFile);
                    }

                    // A null cert here means every source failed, including a generated file that
                    // did not pass the domain check.
                    if (cert != null)
                    {
                        // Logs only when the certificate really changes, comparing thumbprints, so
                        // repeated calls for the same certificate stay quiet.
                        if (_SSLCertificate == null || cert.Thumbprint != _SSLCertificate.Thumbprint)
                        {
                            Logs.Info("Certificat {0} chargé pour le domaine {1}", certFile, domain);
                        }
                        // Always replaces the default, so the last successful LoadCertificate call
                        // decides which domain's certificate the server holds.
                        SetDefaultSSLCert(cert);
                        return true;
                    }
                }
                catch (Exception err)
                {
                    // Every error, including Let's Encrypt failures wrapped in LException, is
                    // logged here and turned into a false return.
                    Logs.Error(err, "Erreur au chargement du certificat du domaine {0}", domain);
                }

                // Reached on a load error and on every path where no certificate was found.
                return false;
            }
        }

        /// <summary>
        /// Runs the full ACME sequence: reuse or create an account, order the domain, publish and
        /// validate the DNS-01 challenge, generate a key and certificate, write the PFX to
        /// certFile, then read it back through LoadCertificateFromFile so the domain check also
        /// applies to the new file.
        /// </summary>
        async Task<X509Certificate2> LetsEncryptGenerate(string domain, string certFile, bool renew)
        {
            // On utilise toujours la version 2 de Let's Encrypt
            Uri leUri = Certes.Acme.WellKnownServers.LetsEncryptV2;

            // renew only changes the log message here and the flag passed to
            // OnCertificateGenerated; the ACME steps are the same either way.
            if (renew)
            {
                Logs.Info("Renouvellement du certificat Let's Encrypt pour '{0}'", domain);
            }
            else
            {
                Logs.Info("Génération d'un certificat Let's Encrypt pour '{0}'", domain);
            }

            // Les informations du certificat
            DCCAcmeResponse dccAcme = new DCCAcmeResponse();


            // Both stay null until an account is loaded or created; the order below needs the
            // context of whichever account succeeded.
            Certes.AcmeContext acme = null; // contient la clef de validation ACME.
            Certes.Acme.IAccountContext account = null;

            // Première étape : trouver ou récupérer un sous-compte sur LE pour pouvoir travailler avec le serveur
            string accountFile = Path.Combine(Path.GetDirectoryName(certFile), "account");
            // The account key is kept as PEM in a file named "account" next to the certificate
            // file, so one account serves every domain stored in that folder.
            if (File.Exists(accountFile))
            {
                // On a déjà un compte
                try
                {
                    // Any failure to read the key or reach the account is swallowed by the empty
                    // catch, which leaves account null and leads to a new account.
                    using (StreamReader file = new StreamReader(accountFile))
                    {
                        // Charge les informations pour se connecter avec le serveur Let's Encrypt
                        acme = new Certes.AcmeContext(leUri, KeyFactory.FromPem(file.ReadToEnd()), null);
                    }
                    // Confirms that the stored key still maps to an account on the server before
                    // it is used for ordering.
                    account = await acme.Account();
                }
                catch { }
            }


            // Reached when no account file exists or the stored one could not be used.
            if (account == null)
            {
                // Sinon on enregistre un nouveau sous-comptes sur LE
                // Ok, on en refait un depuis zéro.
                try
                {
                    // A null key lets Certes create a new account key, which is read back through
                    // AccountKey and saved below.
                    acme = new Certes.AcmeContext(leUri, null, null);
                    // The second argument accepts the terms of service, as account creation
                    // requires.
                    account = await acme.NewAccount(dccAcme.adminMail, true);
                }
                catch (Exception err)
                {
                    throw new LException(err, "la création du compte Let's Encrypt '{0}' a échouée", dccAcme.adminMail);
                }

                // Sauvegarde les informations pour s'y connecter (le fichier n'est réécrit qu'une fois le compte créé)
                using (StreamWriter file = new StreamWriter(accountFile))
                {
                    // Written only after NewAccount succeeds, so a failed registration never
                    // overwrites the key of a working account.
                    file.Write(acme.AccountKey.ToPem());
                }
            }
            

            // Deuxième étape : commander les certificats
            try
            {
                // The order holds a single domain, so the first authorization below is the only
                // one.
                var order = await acme.NewOrder(new[] { domain });


                // Prépare et valide le nom de domaine pour Let's Encrypt (il va vérifier que la clef de validation est bien dans votre DNS)
                // Il va la chercher grâce à la clef de dns challenge
                var authz = (await order.Authorizations()).First();
                // Only the DNS-01 challenge is requested; no HTTP challenge is offered, so
                // validation depends entirely on the TXT record.
                var dnsChallenge = await authz.Dns();
                // The TXT value is derived from the challenge token and the account key, so it
                // only matches for the account that placed this order.
                string dnsChallengeText = acme.AccountKey.DnsTxt(dnsChallenge.Token);


                // Appel la méthode de base qui va modifier le DNS avec la valeur de dnsChallengeText
                OnDns01Validation(dnsChallengeText);

                
                // Petite pause de 10 secondes pour laisser le DNS se propager
                System.Threading.Thread.Sleep(10000);

                // Validate is first called after a fixed ten-second wait and then again every ten
                // seconds while the status stays Pending or Processing; there is no upper limit on
                // the number of rounds.
                Certes.Acme.Resource.Challenge ret;
                ret = await dnsChallenge.Validate();
                while (ret.Status == Certes.Acme.Resource.ChallengeStatus.Pending || ret.Status == Certes.Acme.Resource.ChallengeStatus.Processing)
                {
                    System.Threading.Thread.Sleep(10000);
                    ret = await dnsChallenge.Validate();
                }

                // Invalid throws with the server's error detail, which the catch below wraps in an
                // LException naming the domain.
                if (ret.Status == Certes.Acme.Resource.ChallengeStatus.Invalid)
                {
                    throw new Exception(ret.Error.Detail);
                }



                // Troisième étape : générer les certificats SSL pour ce domaine.
                IKey privateKey = KeyFactory.NewKey(Certes.KeyAlgorithm.ES256);
                
                // Signs a new ES256 key into the CSR; Let's Encrypt issues the certificate for the
                // CommonName, while the other fields come from DCCAcmeResponse.
                var cert = await order.Generate(new CsrInfo
                {
                    CountryName = dccAcme.countryName,
                    State = dccAcme.state,
                    Locality = dccAcme.locality,
                    Organization = dccAcme.organization,
                    OrganizationUnit = "Polaris",
                    CommonName = domain,
                }, privateKey);

                // Sauvegarde le certificat en output
                byte[] pfxBuilder = cert.ToPfx(privateKey).Build("domain", "");
                // File.Create overwrites any existing file, so a renewal replaces the old PFX in
                // place.
                using (FileStream stream = File.Create(certFile))
                {
                    stream.Write(pfxBuilder, 0, pfxBuilder.Length);
                }

                // Appel la méthode de base pour informer de la fin de la génération
                OnCertificateGenerated(certFile, renew);
                

            }
            catch (Exception err)
            {
                throw new LException(err, "la création du certificat Let's Encrypt '{0}' a échouée", domain);
            }

            // Re-reading the file means a certificate whose subject does not pass the domain check
            // comes back as null instead of being returned.
            return LoadCertificateFromFile(domain, certFile);
        }



        /// <summary>
        /// Starts with a default HttpConfig so that the server has usable settings even if none are
        /// assigned.
        /// </summary>
        internal HttpConfig _Configuration = new HttpConfig();
        public HttpConfig Configuration
        {
            get { return _Configuration; }
            set
            {
                // Rejects null so that Start, CleanResourcesTmpDir and LoadCertificate can always
                // read the configuration.
                if (value == null) throw new ArgumentNullException();
                _Configuration = value;
            }
        }
        
        /// <summary>
        /// Name given at construction; it also names the default log operation and appears in start
        /// and stop messages.
        /// </summary>
        public string InternalName { get; private set; }
        
        /// <summary>
        /// Virtual so that a subclass can present another server identifier.
        /// </summary>
        public virtual string ServerTag { get { return "HTTP Embedded Server/1.0"; } }


        /// <summary>
        /// Built from the live listeners, so it shows the addresses and ports actually bound,
        /// including those found by the automatic SSL port search; it is empty while the server is
        /// stopped.
        /// </summary>
        public ListenAddressDirective[] CurrentlyListenOn
        {
            get
            {
                List<ListenAddressDirective> ret = new List<ListenAddressDirective>();
                // _AccessPoints is null before Start and after Stop.
                if (_AccessPoints != null)
                {
                    foreach (HttpServerSlot point in _AccessPoints)
                    {
                        TcpListener listener = point.TcpListener;
                        // A listener without an IP endpoint is skipped instead of causing an
                        // exception.
                        IPEndPoint ep = listener == null ? null : listener.LocalEndpoint as IPEndPoint;
                        if (ep != null)
                        {
                            ret.Add(new ListenAddressDirective(ep.Address, ep.Port, point.IsSSL));
                        }
                    }
                }
                // A new array on each read; changing it does not affect the listeners.
                return ret.ToArray();
            }
        }

        /// <summary>
        /// Null until SetSessionManager is called; nothing here creates one.
        /// </summary>
        public HttpSessionsManager SessionsManager
        {
            get { return _SessionsManager; }
        }

        /// <summary>
        /// Replaces the manager without any locking or handing over of existing state.
        /// </summary>
        public void SetSessionManager(HttpSessionsManager sessionsManager)
        {
            _SessionsManager = sessionsManager;
        }


        /// <summary>
        /// Per-listen-address I/O counters; Start fetches or creates an entry for each bind, and
        /// GetStatistics hands out a copy.
        /// </summary>
        internal readonly IOStatsCollection _Statistics = new IOStatsCollection(false);
        internal bool _UseStatistics = true;

        /// <summary>
        /// Contains the queue of free endpoints
        /// </summary>
        readonly Queue<HttpVirtualSlot> _FreeEndPoints = new Queue<HttpVirtualSlot>();

        /// <summary>
        /// Set whenever a slot is returned to the queue; accept callbacks that found the queue
        /// empty wait on it. Created signalled, so the first wait does not block.
        /// </summary>
        readonly AutoResetEvent _FreeEndChanges = new AutoResetEvent(true);

        /// <summary>
        /// Stores access to start, stop methods so we ensure they do not collide
        /// </summary>
        readonly object _StartStopSyncObject = new object();

        /// <summary>
        /// Public cache manager for this server instance, created with the server.
        /// </summary>
        public readonly HttpCacheManager CacheManager = new HttpCacheManager();

        /// <summary>
        /// Resources keyed by URL path; AddResource overwrites an existing path, so the last
        /// registration for a path wins.
        /// </summary>
        internal readonly ConcurrentDictionary<string, HttpResource> _Resources = new ConcurrentDictionary<string, HttpResource>();

        /// <summary>
        /// All slots created by the last Start, sized by MaxConcurrentRequests; SetFree uses it to
        /// tell current slots from those of an earlier start.
        /// </summary>
        HttpVirtualSlot[] _EndPoints;
        /// <summary>
        /// Listening points of the current run; null means the server is stopped, which Start and
        /// Stop both test.
        /// </summary>
        HttpServerSlot[] _AccessPoints;

        /// <summary>
        /// Optional UPnP helper, started at the end of Start and stopped in Stop.
        /// </summary>
        UPNPBoxManager _UPNPBoxManager;
        internal HttpSessionsManager _SessionsManager = null;

        /// <summary>
        /// Maps an address string to the UTC time its ban ends; expired entries stay until
        /// BanListPurge removes them.
        /// </summary>
        ConcurrentDictionary<string, DateTime> _BanList = new ConcurrentDictionary<string, DateTime>();

        public readonly HttpGuard Guard;

        public readonly ULog Logs;

        /// <summary>
        /// When no log is passed in, a log operation named after internalName is created from the
        /// application log.
        /// </summary>
        public HttpServer(string internalName, ULog logs = null)
        {
            // The guard receives this server and two numeric arguments whose meaning is defined by
            // HttpGuard.
            this.Guard = new HttpGuard(this, 5, 5);
            this.InternalName = internalName;
            this.Logs = logs;
            // Logs must be set before the resources are registered, since later code logs through
            // it.
            if (this.Logs == null)
            {
                this.Logs = ULog.AppLog.CreateLogOperation(internalName);
            }


            // Ajouter des ressources de base pour les sites web
            this.AddResource(new HttpResourceFromManifest("/core/resources/jquery-2.js", "EmbeddedHttpServer.Resources.jquery-2.1.0.js"));
            // Each resource is served from an embedded manifest entry of this assembly under a
            // fixed URL below /core/resources.
            this.AddResource(new HttpResourceFromManifest("/core/resources/jquery-ui-1.js", "EmbeddedHttpServer.Resources.jquery-ui-1.10.4.custom.js"));
            // These calls come from the constructor, so GetCallingAssembly inside
            // AddResourcesFromManifest resolves to this library, where the embedded images and
            // styles live.
            this.AddResourcesFromManifest("/core/resources/ui-lightness/images", "EmbeddedHttpServer.Resources.ui_lightness.images");
            this.AddResourcesFromManifest("/core/resources/ui-lightness", "EmbeddedHttpServer.Resources.ui_lightness.css");
        }

        /// <summary>
        /// Stops the previous manager before replacing it; the new one is started only by the next
        /// Start, not here.
        /// </summary>
        public void SetUPNPAutoConfig(bool isTLR, string serviceName)
        {
            UPNPBoxManager upnpBox = this._UPNPBoxManager;
            if (upnpBox != null) upnpBox.Stop();

            this._UPNPBoxManager = new UPNPBoxManager(this, isTLR, serviceName);
        }

        /// <summary>
        /// Ajoute une ressource souvent demandée par les pages pour bien fonctionner.
        /// </summary>
        /// <param name="resource"></param>
        public void AddResource(HttpResource resource)
        {
            // Uses resource.Path as the key, so two resources with the same path replace each
            // other.
            _Resources.AddOrUpdate(resource.Path, resource, (key, oldValue) => resource);
        }

        /// <summary>
        /// Registers a whole embedded namespace under a URL prefix, or, when the name ends in
        /// ".zip", every entry of that embedded archive.
        /// </summary>
        public void AddResourcesFromManifest(string path, string nameSpace, Assembly assembly = null, string contentType = null, bool cacheNeverExpire = false)
        {
            // Defaults to the assembly that called this method, so callers in other assemblies
            // find their own embedded resources without passing one.
            if (assembly == null) assembly = Assembly.GetCallingAssembly();
            // Si on demande une ressource directement en tant que .zip, ex: EmbeddedHttpServer.Resources.jquery-ui-1.10.4.custom.css.zip
            if (nameSpace.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // The embedded zip is read to the end inside these using blocks;
                // AddResourcesFromZip copies every entry into memory, so nothing depends on the
                // stream once it is closed.
                using (Stream zipStream = assembly.GetManifestResourceStream(nameSpace))
                using (ZipInputStream s = new ZipInputStream(zipStream))
                {
                    AddResourcesFromZip(path, s);
                }
            }
            else
            {
                // Sinon on extrait tout le contenu du namespace comme des ressources
                string ns = nameSpace + '.';
                // Example: with the prefix "/core/resources/ui-lightness" and the namespace "A.B",
                // an entry named "A.B.style.css" is registered as that prefix combined with
                // "style.css".
                foreach (string resourcePath in assembly.GetManifestResourceNames())
                {
                    // The trailing dot added to the namespace keeps "A.Bc.x" from matching the
                    // namespace "A.B".
                    if (resourcePath.StartsWith(ns))
                    {
                        // Forwards the content type and cache setting unchanged to each resource;
                        // a null content type is left for HttpResourceFromManifest to handle.
                        HttpResourceFromManifest resource = new HttpResourceFromManifest(Path.Combine(path, resourcePath.Substring(ns.Length)), resourcePath, assembly, contentType, cacheNeverExpire);
                        this.AddResource(resource);
                    }
                }
            }
        }

        /// <summary>
        /// Reads entries one after the other from the stream; each entry is fully buffered before
        /// the next GetNextEntry, since the zip stream can only move forward.
        /// </summary>
        public void AddResourcesFromZip(string path, ZipInputStream zipStream)
        {
            ZipEntry entry;
            // Stops when GetNextEntry returns null, which is how the end of the archive shows up.
            while ((entry = zipStream.GetNextEntry()) != null)
            {
                // Each entry gets its own buffer, captured by the delegates below.
                MemoryStream s = new MemoryStream();
                zipStream.CopyTo(s);
                byte[] buffer = s.ToArray();
                // The factory returns a new MemoryStream over the shared buffer on each call, so
                // every request reads from its own position. The content type comes from the
                // entry's file extension.
                this.AddResource(new HttpResourceFromStream(Path.Combine(path, entry.Name), HttpResource.GetContentTypeFromFileExtension(Path.GetExtension(entry.Name)), delegate () { return new MemoryStream(buffer); }, false, true));

                // Also registers the folder path of each index.html, so that requesting the folder
                // serves the page.
                if (entry.Name.EndsWith("index.html"))
                {
                    // Un 'nom de ressource redondante' pour le dossier en cours, sans le '/index.html' à la fin
                    string redondant = entry.Name.Substring(0, entry.Name.Length - "index.html".Length);
                    // Example: "docs/index.html" gives "docs/", combined with the prefix; a root
                    // "index.html" leaves an empty string, so the prefix plus "/" is used instead.
                    this.AddResource(new HttpResourceFromStream(redondant != "" ? Path.Combine(path, redondant) : path + "/", HttpResource.GetContentTypeFromFileExtension(Path.GetExtension(entry.Name)), delegate () { return new MemoryStream(buffer); }, false, true));
                }
            }
        }

        /// <summary>
        /// Mirrors a folder tree under the URL prefix, or loads a zip file from disk in the same
        /// way as an embedded zip.
        /// </summary>
        public void AddResourcesFromDisk(string path, string diskPath)
        {
            // Si jamais on demande une ressource directement en tant que .zip, ex: js.zip
            if (diskPath.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // The file is read through in full by AddResourcesFromZip while these streams are
                // open, so the served content does not depend on the file afterwards.
                using (FileStream fileStream = File.OpenRead(diskPath))
                using (ZipInputStream s = new ZipInputStream(fileStream))
                {
                    AddResourcesFromZip(path, s);
                }
            }
            else
            {
                // Sinon, on ajoute toutes les ressources du système de fichier
                foreach (string directory in Directory.GetDirectories(diskPath))
                {
                    // Recursion: each sub-folder name is added to the URL prefix, so
                    // "<disk>/img/a.png" becomes "<prefix>/img/a.png".
                    this.AddResourcesFromDisk(Path.Combine(path, Path.GetFileName(directory)), directory);
                }
                // Files are registered as file-backed resources that point at their disk path.
                foreach (string file in Directory.GetFiles(diskPath))
                {
                    // HttpResourceFromFile keeps the disk path instead of copying the content,
                    // unlike the zip branch.
                    this.AddResource(new HttpResourceFromFile(Path.Combine(path, Path.GetFileName(file)), file));
                }
            }
        }


        // Supprime les fichiers temporaires non utilisés (ils devrait l'être normalement si le système les archive bien)
        private void CleanResourcesTmpDir()
        {
            // Only files whose names start with the "embeddedhttpServerTmpFile-" prefix are
            // removed; other files in the temp folder stay. Called from Start, before any listener
            // opens.
            foreach (string file in Directory.GetFiles(_Configuration.GetTmpPathDir(), "embeddedhttpServerTmpFile-*"))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Hook run inside the start lock, after any running instance has been stopped and before
        /// the slot pool is rebuilt.
        /// </summary>
        protected virtual void OnBeforeStart()
        {
        }

        protected virtual void OnAfterStart()
        {
        }

        /// <summary>
        /// Restarts when already running, rebuilds the slot pool, opens every configured listener,
        /// optionally finds a free SSL port, then starts UPnP and runs OnAfterStart. autoFindSSL
        /// only matters when no SSL listener could be opened.
        /// </summary>
        public virtual void Start(bool autoFindSSL = true)
        {
            Logs.Log(LogLevel.Information, "démarrage du service {0}", this.InternalName);
            lock (_StartStopSyncObject)
            {
                // Stop takes the same lock again; the lock is re-entrant for the same thread, so
                // this nested call does not deadlock.
                if (_AccessPoints != null)
                {
                    Stop(true);
                }
                // Runs before the configuration is read, so a subclass may still change
                // Configuration here.
                this.OnBeforeStart();

                HttpConfig cfg = this._Configuration;

                // The pool size is fixed for the whole run; changing MaxConcurrentRequests only
                // takes effect at the next Start.
                this._EndPoints = new HttpVirtualSlot[cfg.MaxConcurrentRequests];
                lock (_FreeEndPoints)
                {
                    // Slots from a previous start are dropped from the queue, and SetFree later
                    // refuses to put them back since they are no longer in _EndPoints.
                    _FreeEndPoints.Clear(); // les emplacements d'un démarrage précédent ne servent plus
                    for (int i = 0; i < _EndPoints.Length; i++)
                    {
                        HttpVirtualSlot ep = new HttpVirtualSlot();
                        _EndPoints[i] = ep;
                        _FreeEndPoints.Enqueue(ep);
                    }
                }
                // Wakes any accept callback still waiting, so it sees the refilled queue.
                _FreeEndChanges.Set();

                // Must finish before the listeners open; an error in it propagates out of Start
                // and leaves _AccessPoints unassigned.
                CleanResourcesTmpDir();

                // Each directive opens one listener; a failure is logged and skipped, so the
                // server can run on the addresses that did bind.
                ListenAddressDirective[] listens = cfg.BindAddresses;
                // Set only when an SSL listener actually started, since the assignment comes after
                // Start and BeginAcceptTcpClient succeed.
                bool has443 = false;
                bool ipv4 = false;
                bool ipv6 = false;
                List<HttpServerSlot> entryPoints = new List<HttpServerSlot>();
                foreach (ListenAddressDirective listen in listens)
                {
                    Logs.Log(LogLevel.Information, "démarrage de l'écoute sur {0}", listen.ToString());
                    try
                    {
                        // The families seen decide which wildcard addresses the automatic SSL
                        // search binds later.
                        if (listen.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            ipv6 = true;
                        }
                        else if (listen.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipv4 = true;
                        }

                        // The two branches differ only in the SSL flag passed to HttpServerSlot;
                        // both start listening and arm the first accept at once.
                        if (listen.SSL)
                        {
                            IPEndPoint ep = new IPEndPoint(listen.Address, listen.Port);
                            HttpServerSlot point = new HttpServerSlot(this, new TcpListener(ep), true, this._Statistics.GetOrCreateForLAD(listen));
                            point.TcpListener.Start();
                            point.TcpListener.BeginAcceptTcpClient(this.OnNewConnection, point);
                            entryPoints.Add(point);
                            has443 = true;
                        }
                        else
                        {
                            IPEndPoint ep = new IPEndPoint(listen.Address, listen.Port);
                            HttpServerSlot point = new HttpServerSlot(this, new TcpListener(ep), false, this._Statistics.GetOrCreateForLAD(listen));
                            point.TcpListener.Start();
                            point.TcpListener.BeginAcceptTcpClient(this.OnNewConnection, point);
                            entryPoints.Add(point);
                        }
                    }
                    catch (Exception err)
                    {
                        Logs.Error(err, "ne peut écouter sur {0}", listen.ToString());
                    }
                }

                // Runs when no configured SSL listener came up and the caller allowed the search.
                if (!has443 && autoFindSSL)
                {
                    // Pas d'écoute en SSL, auto trouver un port libre pour écouter pour le SSL
                    int port = cfg.DefaultServicePort;
                    // Example: with a default port of 80, the port is raised to 3000 and then
                    // becomes 3443, and ports 3443 to 3942 are tried in turn.
                    if (port < 3000) port = 3000; // éviter d'écouter sur divers ports détournés.
                    port += 443;
                    // At most 500 ports are tried; when all fail, the server runs without SSL and
                    // nothing is logged.
                    for (int maxTry = port + 500; port < maxTry; port++)
                    {
                        try
                        {
                            List<ListenAddressDirective> l = new List<ListenAddressDirective>();
                            // Binds the IPv4 and IPv6 wildcards for the families found in the
                            // configured addresses; when none were found, the list is empty and
                            // the first port ends the search with no listener.
                            if (ipv4)
                            {
                                l.Add(new ListenAddressDirective(IPAddress.Any, port, true));
                            }
                            if (ipv6)
                            {
                                l.Add(new ListenAddressDirective(IPAddress.IPv6Any, port, true));
                            }

                            // A failure on either family jumps to the catch and the next port is
                            // tried.
                            foreach (ListenAddressDirective listen in l)
                            {
                                IPEndPoint ep = new IPEndPoint(listen.Address, listen.Port);
                                HttpServerSlot point = new HttpServerSlot(this, new TcpListener(ep), true, this._Statistics.GetOrCreateForLAD(listen));
                                point.TcpListener.Start();
                                point.TcpListener.BeginAcceptTcpClient(this.OnNewConnection, point);
                                entryPoints.Add(point);
                                Logs.Info("écoute automatique en SSL sur {0}", listen);
                            }
                            // Leaves the search after the first port where every bind succeeded.
                            break;
                        }
                        catch
                        {
                            // couldn't bind
                        }
                    }

                }

                // Published only after all binds, so CurrentlyListenOn and Stop see the complete
                // set.
                this._AccessPoints = entryPoints.ToArray();


                // UPnP starts only once the listeners exist.
                UPNPBoxManager upnpBox = this._UPNPBoxManager;
                if (upnpBox != null) upnpBox.Start();


                OnAfterStart();
            }
        }

        /// <summary>
        /// Waits up to 30 seconds for active slots to finish.
        /// </summary>
        public void Stop()
        {
            Stop(true, 30);
        }

        /// <summary>
        /// With false, the listeners close and the call returns without waiting for active
        /// requests.
        /// </summary>
        public void Stop(bool waitForTermination)
        {
            Stop(waitForTermination, 30);
        }

        protected virtual void OnBeforeStopped()
        {
        }

        protected virtual void OnAfterStopped()
        {
        }

        public void ResetStatistics()
        {
        }

        /// <summary>
        /// Returns a copy, so callers can read it while the live counters keep changing.
        /// </summary>
        public IOStatsCollection GetStatistics()
        {
            return _Statistics.Copy();
        }




        /// <summary>
        /// Stops accepting, stops UPnP, then, when asked, polls the slots once a second until all
        /// are free or timeout seconds have passed, after which the remaining busy slots are
        /// killed.
        /// </summary>
        public virtual void Stop(bool waitForTermination, int timeout)
        {
            // Checked outside the lock, only to decide whether to log the request.
            if (_AccessPoints != null)
            {
                Logs.Log(LogLevel.Information, "demande d'arrêt du service {0}", this.InternalName);
            }

            lock (_StartStopSyncObject)
            {
                // Read under the lock, so a concurrent Start cannot swap in a new set while this
                // one is being stopped.
                HttpServerSlot[] points = _AccessPoints;
                if (points != null)
                {
                    Logs.Log(LogLevel.Information, "arrêt du service {0}", this.InternalName);
                    OnBeforeStopped();
                    // Cleared before the listeners stop, so the server counts as stopped even
                    // while slots are still draining.
                    _AccessPoints = null;
                    // IsClosed is set before TcpListener.Stop, so the accept callback that Stop
                    // completes sees the flag and neither logs an error nor re-arms.
                    foreach (HttpServerSlot point in points)
                    {
                        point.IsClosed = true;
                        point.TcpListener.Stop();
                    }

                    // Stopped inside the same lock, the reverse of the order used in Start.
                    UPNPBoxManager upnpBox = this._UPNPBoxManager;
                    if (upnpBox != null) upnpBox.Stop();

                    // Without waiting, the busy slots keep running after Stop returns.
                    if (waitForTermination)
                    {
                        DateTime begin = DateTime.UtcNow;
                        bool stopped = false;
                        while (!stopped)
                        {
                            stopped = true;
                            // Taken for each scan, since SetFree changes slot states and the queue
                            // under the same lock.
                            lock (_FreeEndPoints)
                            {
                                foreach (HttpVirtualSlot slot in _EndPoints)
                                {
                                    // StopIfInactive is called on each pass for every busy slot;
                                    // the loop continues while any slot is still busy.
                                    if (slot._State != HttpVirtualSlotStates.free)
                                    {
                                        slot.StopIfInactive();
                                        stopped = false;
                                    }
                                }
                            }

                            if (!stopped)
                            {
                                // Example: with the default 30 seconds, about 30 one-second rounds
                                // run before the remaining slots are killed.
                                if ((DateTime.UtcNow - begin).TotalSeconds >= timeout)
                                {
                                    lock (_FreeEndPoints)
                                    {
                                        foreach (HttpVirtualSlot slot in _EndPoints)
                                        {
                                            if (slot._State != HttpVirtualSlotStates.free)
                                            {
                                                // Kill is the last resort once the timeout has
                                                // passed; the loop then ends without checking again.
                                                slot.Kill();
                                            }
                                        }
                                    }
                                    break;
                                }
                                // The sleep runs outside the queue lock, so slots can call SetFree
                                // while Stop is waiting.
                                Thread.Sleep(1000);
                            }
                        }
                    }

                    // Runs once the wait or the kill is done, or right away when no waiting was
                    // asked for.
                    OnAfterStopped();
                }
            }
        }

        /// <summary>
        /// Called when a slot's connection ends: resets the slot, puts it back in the queue if it
        /// belongs to the current pool, and wakes one waiting accept callback.
        /// </summary>
        internal void SetFree(HttpVirtualSlot usedSlot)
        {
            // Reset before the queue lock is taken; the Stop and BanIP scans read the state under
            // that lock.
            usedSlot._State = HttpVirtualSlotStates.free;
            usedSlot._ClientSlot = null;
            lock (_FreeEndPoints)
            {
                // A slot from an earlier Start is reset but not queued again, so the new pool
                // keeps exactly MaxConcurrentRequests slots.
                if (Array.IndexOf(_EndPoints, usedSlot) >= 0) // sinon emplacement d'un démarrage précédent
                {
                    _FreeEndPoints.Enqueue(usedSlot);
                }
            }
            // The event is auto-reset, so one waiting accept callback is released for each slot
            // freed.
            _FreeEndChanges.Set();
        }

        /// <summary>
        /// Accept callback: finishes the accept, rejects banned addresses, waits for a free slot,
        /// starts the client on it, then arms the next accept.
        /// </summary>
        private void OnNewConnection(IAsyncResult ar)
        {
            HttpServerSlot point = (HttpServerSlot)ar.AsyncState;
            // After Stop, the callback that completes the pending accept does nothing: it neither
            // reports an error nor accepts again.
            if (!point.IsClosed)
            {
                try
                {
                    // Throws once the listener is stopped; the catch below stays silent when the
                    // point is closed.
                    TcpClient tcp = point.TcpListener.EndAcceptTcpClient(ar);
                    IPEndPoint ep = tcp.Client.RemoteEndPoint as IPEndPoint;

                    DateTime ban;
                    // Bans are looked up by the address text, so the same address always matches
                    // the key written by BanIP.
                    if (point.Server._BanList.TryGetValue(ep.Address.ToString(), out ban))
                    {
                        // Example: with a ban ending at 12:00 UTC, a connection at 11:59 is closed
                        // at once, while one at 12:01 purges the expired entries and is served.
                        if (ban > DateTime.UtcNow)
                        {
                            tcp.Close();
                            ep = null;
                        }
                        else
                        {
                            // The purge goes through the whole list, not just this address, so
                            // every expired ban is removed at once.
                            BanListPurge();
                        }
                    }


                    if (ep != null)
                    {
                        // Each connection gets its own log operation tagged with the remote
                        // endpoint.
                        ULog logs = point.Server.Logs.CreateLogOperation(null);
                        logs.SetInformation(null, 0, null, null, ep);

                        HttpVirtualSlot slot = null;
                        // Blocks this callback while the pool is empty; no new accept is armed in
                        // the meantime, so extra clients wait in the listener's backlog.
                        while (slot == null)
                        {
                            lock (_FreeEndPoints)
                            {
                                if (_FreeEndPoints.Count > 0)
                                {
                                    slot = _FreeEndPoints.Dequeue();
                                }
                            }
                            if (slot == null)
                            {
                                // Woken by SetFree or Start; the loop then tries the queue again,
                                // since another callback may have taken the slot first.
                                _FreeEndChanges.WaitOne();
                            }
                        }
                        // The slot records its listening point before the client starts; the point
                        // carries the SSL flag and the statistics entry.
                        slot._AccessPoint = point;
                        slot._ClientSlot = new HttpClientSlot(slot, logs, tcp);
                        slot._ClientSlot.Start();

                    }
                }
                catch (Exception err)
                {
                    // Errors are only logged while the point is open, since accepts failing during
                    // Stop are expected.
                    if (!point.IsClosed)
                    {
                        Logs.Error(err, "impossible d'accepter une nouvelle connexion");
                    }
                }
                try
                {
                    // Arms the next accept even when this one failed, so a single bad connection
                    // does not stop the listener.
                    point.TcpListener.BeginAcceptTcpClient(OnNewConnection, point);
                }
                catch (Exception err)
                {
                    if (!point.IsClosed)
                    {
                        Logs.Error(err, "impossible d'écouter sur le support {0}", point);
                    }
                }
            }
        }

        /// <summary>
        /// Carries the raw network stream, the client and the bytes already read, for handlers that
        /// take over a connection.
        /// </summary>
        public class CompatibilityEventArgs
        {
            public readonly NetworkStream NetStream;
            public readonly TcpClient TcpLnk;
            public readonly byte[] BufferRead;

            internal CompatibilityEventArgs(NetworkStream netStream, TcpClient tcpClient, byte[] buffer)
            {
                NetStream = netStream;
                BufferRead = buffer;
                TcpLnk = tcpClient;
            }
        }
        /// <summary>
        /// Handlers receive the connection when OnCompatibilityRequired raises the event.
        /// </summary>
        public delegate void CompatibilityEventHandler(CompatibilityEventArgs args);
        public event CompatibilityEventHandler CompatibilityRequired;

        /// <summary>
        /// Returns true only when at least one handler is attached and has been called; with no
        /// handler the connection is left to the caller.
        /// </summary>
        internal bool OnCompatibilityRequired(NetworkStream originalStream, TcpClient tcpClient, byte[] alreadyRead)
        {
            if (CompatibilityRequired != null)
            {
                CompatibilityRequired(new CompatibilityEventArgs(originalStream, tcpClient, alreadyRead));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds an error body from the exception chain; the status code comes from the innermost
        /// exception, and stack traces are shown only for internal server errors.
        /// </summary>
        public virtual void OnBuildExceptionPage(HttpResponse response, Exception error)
        {
            Exception last = error;
            List<Exception> errors = new List<Exception>();
            // Walks the chain of inner exceptions; each one is inserted at the front, so the list
            // ends up innermost first and last holds the innermost.
            while (error != null)
            {
                last = error;
                errors.Insert(0, error);
                error = error.InnerException;
            }

            // Status and content type can only be changed before the headers are sent; otherwise
            // the body is appended in the content type already set.
            if (!response.HeaderSent)
            {
                // Example: an IOException wrapping a FileNotFoundException gives 404, an
                // HttpErrorException gives its own code, and anything else gives 500.
                if (last is HttpErrorException)
                {
                    response.ResponseCode = ((HttpErrorException)last).ErrorCode;
                }
                else if (last is FileNotFoundException)
                {
                    response.ResponseCode = HttpStatusCode.NotFound;
                }
                else
                {
                    response.ResponseCode = HttpStatusCode.InternalServerError;
                }
                response.ContentType = HttpContentTypes.Html;
            }

            // Decides between the HTML layout and plain text from the content type in force.
            bool isHtml = response.ContentType.StartsWith("text/html");

            // This marker is written first in both formats, before any message.
            response.Write("<!-- ##!! ERROR !!## -->");
            
            if (isHtml)
            {
                response.Write("<div class='fatal-error'>");
                foreach (Exception err in errors)
                {
                    response.Write("<div class='fe-encapsulated'>");
                    response.Write("<p class='fe-titre'>");
                    response.Write(WebUtility.HtmlEncode(err.Message));
                    response.Write("</p>");

                    // For any status other than 500, the loop stops after the innermost message,
                    // so no stack trace is shown.
                    if (response.ResponseCode != HttpStatusCode.InternalServerError)
                    {
                        break;
                    }

                    if (err.StackTrace != null)
                    {
                        response.Write("<ul class='fe-ss'><li>");
                        response.Write(WebUtility.HtmlEncode(err.StackTrace).Replace("\r", "").Replace("\n", "</li><li>"));
                        response.Write("</li></ul>");
                    }
                }

                // Writes one closing tag for each exception in the chain, then closes the outer
                // container.
                foreach (Exception err in errors)
                {
                    response.Write("</div>");
                }
                response.Write("</div>");
            }
            else
            {
                // The plain text form lists every exception with its message and an indented stack
                // trace, with no HtmlEncode and no status check.
                foreach (Exception err in errors)
                {
                    response.Write("* ");
                    response.Write(err.Message);
                    response.Write("\r\n\t");
                    response.Write((err.StackTrace ?? "").Replace("\n", "\n\t"));
                    response.Write("\r\n");
                }
            }
        }

        /// <summary>
        /// Writes only the name of the status code, such as "NotFound", as the body.
        /// </summary>
        public virtual void OnBuildGenericErrorPage(HttpResponse response, HttpStatusCode errorCode)
        {
            response.ResponseCode = errorCode;
            response.ContentType = HttpContentTypes.Html;
            // The enum name is used as the whole page content.
            response.Write(errorCode.ToString());
        }

        public virtual void OnRequest(HttpResponse response)
        {
        }

        /// <summary>
        /// Internal entry point that forwards to the overridable check; the result depends on the
        /// subclass.
        /// </summary>
        internal bool RequestAuthorization(HttpResponse response, string user, string password)
        {
            return this.OnRequestAuthorization(response, user, password);
        }

        protected virtual bool OnRequestAuthorization(HttpResponse response, string user, string password)
        {
            // virtual function : returns always false for advanced security to prevent hacking and bruteforce

            return false;
        }

        /// <summary>
        /// Clean the banlist of unwanted entries
        /// </summary>
        public void BanListPurge()
        {
            // Removes every ban whose end time has passed; entries still in force stay.
            foreach (KeyValuePair<string, DateTime> rm in _BanList)
            {
                if (rm.Value < DateTime.UtcNow)
                {
                    DateTime s;
                    _BanList.TryRemove(rm.Key, out s);
                }
            }
        }

        /// <summary>
        /// Ban the connections from an ip address during a time
        /// </summary>
        /// <param name="addr">The IP Address</param>
        /// <param name="time">The ban length</param>
        public void BanIP(IPAddress addr, TimeSpan time)
        {
            // A new ban or a repeated one both set the end time to now plus the length, so banning
            // again restarts the period instead of adding to it.
            _BanList.AddOrUpdate(addr.ToString(), DateTime.UtcNow.Add(time), (k, o) => DateTime.UtcNow.Add(time));
            // Existing connections from the address are asked to stop too, not only new ones
            // refused.
            lock (_FreeEndPoints)
            {
                foreach (HttpVirtualSlot slot in _EndPoints)
                {
                    if (slot._State != HttpVirtualSlotStates.free)
                    {
                        // The null-conditional returns null for a slot without a client, which
                        // Equals treats as no match.
                        if (addr.Equals(slot._ClientSlot?._IPAddress))
                        {
                            slot.StopIfInactive();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unban an ip address
        /// </summary>
        /// <param name="addr"></param>
        public void UnbanIP(IPAddress addr)
        {
            // Removes the ban at once; a missing entry is ignored.
            DateTime b;
            _BanList.TryRemove(addr.ToString(), out b);
        }
        
        
        /// <summary>
        /// Cached local IPv4 subnets and IPv6 addresses, filled by the first GetLinkType call; they
        /// stay until RefreshSubnets clears them.
        /// </summary>
        IPSubnet[] _OurSubnets;
        IPAddress[] _IPs6;

        /// <summary>
        /// Force une recherche des sous-réseaux locaux (=cartes réseaux connectées)
        /// </summary>
        public void RefreshSubnets()
        {
            // Clearing one cache is enough, since GetLinkType rebuilds both when either one is
            // null.
            _OurSubnets = null;
        }
        
        /// <summary>
        /// Retourne le type de lien avec l'IP spécifiée. Par exemple, permet de savoir si la demande viens du même ordinateur ou du réseau local (partage aussi le LAN est considéré comme tel, et un lien par
        /// réseau virtuel local).
        /// </summary>
        /// <param name="remoteAddr">L'adresse en question à interroger</param>
        /// <returns></returns>
        public LinkType GetLinkType(IPAddress remoteAddr)
        {
            // Loopback addresses are always Local, before any interface is checked.
            if (IPAddress.IsLoopback(remoteAddr))
                return LinkType.Local;

            // list of our subnets
            IPSubnet[] ipSubNets = this._OurSubnets;
            IPAddress[] ipSubIPv6 = this._IPs6;

            // Reads of the caches go through locals, so a concurrent RefreshSubnets cannot null
            // them halfway through.
            if (ipSubNets == null || ipSubIPv6 == null)
            {
                // create a list of subnets
                List<IPSubnet> ips = new List<IPSubnet>();
                List<IPAddress> ipv6 = new List<IPAddress>();
                foreach (NetworkInterface nc in NetworkInterface.GetAllNetworkInterfaces())
                {
                    IPInterfaceProperties prop = nc.GetIPProperties();
                    if (prop != null)
                    {
                        foreach (var uipi in prop.UnicastAddresses)
                        {
                            if (uipi != null)
                            {
                                try
                                {
                                    // IPv4 addresses are kept with their mask for subnet tests;
                                    // IPv6 addresses are kept only for exact matches.
                                    if (uipi.Address.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        // IPV4
                                        ips.Add(new IPSubnet(uipi.Address, uipi.IPv4Mask));
                                    }
                                    else if (uipi.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                    {
                                        ipv6.Add(uipi.Address);
                                    }
                                }
                                catch (Exception err)
                                {
                                    Logs.Error(err, "erreur lors de la détection des paramètres de la carte pour l'IP {0}", uipi.Address);
                                }
                            }
                        }
                    }
                }
                
                // store the result
                ipSubNets = ips.ToArray();
                ipSubIPv6 = ipv6.ToArray();
                // The caches are written without a lock; two calls running at once would each
                // build their own list.
                this._OurSubnets = ipSubNets;
                this._IPs6 = ipSubIPv6;
            }
            
            // check if the ip is any of the subnets
            if (remoteAddr.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // IPV6 support
                foreach (IPAddress mine in ipSubIPv6)
                {
                    // An IPv6 address equal to one of ours is Host; link-local is LAN; anything
                    // else is WAN, with no prefix test.
                    if (mine.Equals(remoteAddr)) return LinkType.Host;
                }
                // Only link-local is treated as LAN; a global IPv6 address on the same network
                // still gives WAN.
                if (remoteAddr.IsIPv6LinkLocal) return LinkType.LAN;
                return LinkType.WAN;
            }
            else
            {
                // IPV4
                LinkType result = LinkType.WAN;
                // Goes through every subnet, since an exact match anywhere must win over an
                // earlier subnet match.
                foreach (IPSubnet mine in ipSubNets)
                {
                    // Equality with one of our own addresses returns Host right away.
                    if (mine.Address.Equals(remoteAddr))
                    {
                        return LinkType.Host;
                    }
                    else if (mine.IsOnSubnet(remoteAddr))
                    {
                        result = LinkType.LAN;
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// Retourne la liste des IP utilisables, en fonction des interfaces réseaux du PC et des points d'entrées du serveur.
        /// </summary>
        /// <returns></returns>
        public List<UnicastIPAddressInformation> GetReachableIPAddresses()
        {
            // Pairs each interface address with each live listener of the same family; an address
            // is added once for every listener that matches it, so it can appear more than once.
            var allInetAddr = new List<UnicastIPAddressInformation>();
            foreach (NetworkInterface nc in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var uipi in nc.GetIPProperties().UnicastAddresses)
                {
                    foreach (var listen in CurrentlyListenOn)
                    {
                        // Addresses are only compared within the same family, so an IPv4 listener
                        // never adds an IPv6 address.
                        if (listen.Address.AddressFamily == uipi.Address.AddressFamily)
                        {
                            if (listen.Address.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                // A wildcard listener (::) accepts every IPv6 address of the
                                // machine; otherwise the text of the addresses must be equal.
                                if (listen.Address.ToString() == IPAddress.IPv6Any.ToString() || listen.Address.ToString() == uipi.Address.ToString())
                                {
                                    allInetAddr.Add(uipi);
                                }
                            }
                            else 
                            {
                                if (listen.Address.ToString() == IPAddress.Any.ToString() || listen.Address.ToString() == uipi.Address.ToString())
                                {
                                    allInetAddr.Add(uipi);
                                }
                            }
                        }
                    }
                }
            }

            return allInetAddr;
        }

        /// <summary>
        /// Returns the first reachable IPv4 address lying in a subnet of the machine's interfaces,
        /// or null when there is none.
        /// </summary>
        public IPAddress GetLanIP()
        {
            // create a list of subnets
            List<IPSubnet> ips = new List<IPSubnet>();
            IPAddress full = IPAddress.Broadcast;
            foreach (NetworkInterface nc in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties prop = nc.GetIPProperties();
                if (prop != null)
                {
                    foreach (var uipi in prop.UnicastAddresses)
                    {
                        if (uipi != null)
                        {
                            try
                            {
                                if (uipi.Address.AddressFamily == AddressFamily.InterNetwork && !full.Equals(uipi.IPv4Mask))
                                {
                                    // IPV4
                                    ips.Add(new IPSubnet(uipi.Address, uipi.IPv4Mask));
                                }
                            }
                            catch (Exception err)
                            {
                                Logs.Error(err, "erreur lors de la détection des paramètres de la carte pour l'IP {0}", uipi.Address);
                            }
                        }
                    }
                }
            }

            // Goes through the reachable addresses in interface order and stops at the first
            // match, so the result depends on the order the system lists its interfaces.
            foreach (var ipinfo in GetReachableIPAddresses())
            {
                if (ipinfo.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    foreach (IPSubnet sub in ips)
                    {
                        if (sub.IsOnSubnet(ipinfo.Address))
                        {
                            // Returns at the first subnet that accepts the address, according to
                            // IPSubnet.IsOnSubnet.
                            return ipinfo.Address;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first reachable IPv6 address that is neither link-local nor loopback and is
        /// flagged as DNS eligible, or null.
        /// </summary>
        public IPAddress GetPublicIPv6Address()
        {
            foreach (var ipinfo in GetReachableIPAddresses())
            {
                if (ipinfo.Address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // All three conditions must hold; a global address that is not DNS eligible is
                    // skipped.
                    if (!ipinfo.Address.IsIPv6LinkLocal && !IPAddress.IsLoopback(ipinfo.Address) && ipinfo.IsDnsEligible)
                    {
                        return ipinfo.Address;
                    }
                }
            }

            return null;
        }
    }
}
