/*
 * Tests the Ralvemex scheduled tasks against a test database: the SED export of articles, supplier
 * orders, transfers and web customer orders; the import of scanned transfer quantities; and the
 * licence gate. Each test builds a fresh daemon and pool with Daemon, then inserts its own rows
 * through the Article and Transfert helpers. Lance passes the arguments to a task only as XML
 * text, the way a scheduler would hand them over. The export test reads the counters first so it
 * can predict the next file names, since each file name carries the next counter value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using evleNex;
using logger;
using PlugIns;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using Xunit;

namespace Vega.Tests
{
    /// <summary>
    /// 004 : les tâches planifiées Ralvemex (exportation SED, mise à jour des transferts) et leur porte de licence
    /// </summary>
    public class RalvemexTests
    {
        /// <summary>
        /// Shared across tests through Interlocked, so every store created by Article gets a
        /// distinct code_magasin even when tests run in parallel.
        /// </summary>
        private static int _Compteur;

        /// <summary>
        /// A new uniquely named temporary folder on each call, so export and import folders never
        /// see files from another run.
        /// </summary>
        private static string Dossier()
        {
            string dossier = Path.Combine(Path.GetTempPath(), "ralvemex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            return dossier;
        }

        /// <summary>
        /// TmpPath is given with a trailing separator; the pool URL is set again after construction
        /// so the pool points at the same test database.
        /// </summary>
        private static ReplicationDaemon Daemon()
        {
            TestDatabase.NewPool();
            ReplicationDaemon daemon = new ReplicationDaemon(new ReplicationDaemon.DaemonConfig { DbUrl = TestDatabase.Url.ToString(), Port = 0, TmpPath = Dossier() + Path.DirectorySeparatorChar });
            daemon.Pool.DbURL = TestDatabase.Url;
            return daemon;
        }

        private static long Sql(ContexteMetier c, string sql) => TestDatabase.Long(c, sql);

        private static string Texte(ContexteMetier c, string sql) => Convert.ToString(c.SQLReader(sql));

        /// <summary>
        /// Reads a Ralvemex counter stored as text in params_base; MAX with COALESCE gives 0 when
        /// the key is absent.
        /// </summary>
        private static int Compteur(ContexteMetier c, string cle) => Convert.ToInt32(c.SQLReader($"SELECT COALESCE(MAX(params_value), '0') FROM params_base WHERE params_key = '{cle}'"));

        /// <summary>
        /// ToXml is found by reflection, so any argument class with a public parameterless ToXml
        /// works; the task then sees only the serialized form.
        /// </summary>
        private static CronTache.CronTacheRunOutArgs Lance(CronTache tache, object args, ContexteReplicateur ctx)
        {
            tache.LoadArgs((string)args.GetType().GetMethod("ToXml").Invoke(args, null));
            return tache.Execute(ctx);
        }

        /// <summary>
        /// Un magasin, un article de ce magasin et son code barre "88…" ; rend le magasin, l'article et le code
        /// </summary>
        private static (long magasin, long article, long critmod, string code) Article(ContexteMetier c)
        {
            // The country code '250-FR' is what the export test expects to appear as "FR" in the
            // transfer header record.
            long pays = Sql(c, "INSERT INTO pays (libelle, codeiso) VALUES ('France', '250-FR') RETURNING no_pays");
            long magasin = Sql(c, $"INSERT INTO magasin (code_magasin, nom, t_nomsociete, adresse1, code_postal, ville, no_pays) VALUES ('R{Interlocked.Increment(ref _Compteur)}', 'mag', 'Société', '1 rue', '75001', 'Paris', {pays}) RETURNING no_magasin");
            // These category labels are expected back as zero-padded numbers in the article
            // record: 30, 20 and 10 from the dimensions, then 12.
            long c3 = Sql(c, "INSERT INTO categorie3 (libelle) VALUES ('12 euros') RETURNING no_categorie3");
            long c4 = Sql(c, "INSERT INTO categorie4 (libelle) VALUES ('30x20x10') RETURNING no_categorie4");
            long modele = Sql(c, $"INSERT INTO modele (code_modele, libelle, no_categorie3, no_categorie4) VALUES ('M{magasin}', 'Veste', {c3}, {c4}) RETURNING no_modele");
            long critmod = Sql(c, $"INSERT INTO critmod (no_modele, libelle) VALUES ({modele}, 'rouge') RETURNING no_critmod");
            long taille = Sql(c, "INSERT INTO libtaille (libelle) VALUES ('M') RETURNING no_libtaille");
            long article = Sql(c, $"INSERT INTO article (no_critmod, no_libtaille, no_magasin) VALUES ({critmod}, {taille}, {magasin}) RETURNING no_article");
            // Eleven digits from the clock tick count after "88" give a 13-character barcode that
            // changes between runs.
            string code = "88" + (DateTime.Now.Ticks % 100000000000L).ToString("00000000000");
            long no_code = Sql(c, $"INSERT INTO code (code, type) VALUES ('{code}', 1) RETURNING no_code");
            Sql(c, $"INSERT INTO critcode (no_code, no_critmod, no_libtaille) VALUES ({no_code}, {critmod}, {taille}) RETURNING no_code");
            return (magasin, article, critmod, code);
        }

        /// <summary>
        /// Un transfert vers un autre magasin depuis le magasin donné : 4 pièces demandées, ligne 3
        /// </summary>
        private static long Transfert(ContexteMetier c, long depuis, long article, long critmod)
        {
            // The destination store copies the source store's country and takes the code 'V'
            // followed by its own number.
            long vers = Sql(c, $"INSERT INTO magasin (code_magasin, nom, no_pays) SELECT 'V' || no_magasin, 'dest', no_pays FROM magasin WHERE no_magasin = {depuis} RETURNING no_magasin");
            long ent = Sql(c, "INSERT INTO mvtent (libelle) VALUES ('Réassort') RETURNING no_mvtent");
            // The row belongs to the destination store and points back to the source through
            // no_magasinlien; maj starts at 1, and the import test expects it to become 2.
            long mm = Sql(c, $"INSERT INTO mvtmagasin (no_mvtent, no_magasin, no_magasinlien, typeent, maj, datevaleur) VALUES ({ent}, {vers}, {depuis}, 128, 1, now()) RETURNING no_mvtmagasin");
            // 3 << 14 = 49152 puts line number 3 in the upper bits; the export test expects
            // "0000003" before the barcode in the OPL record.
            long lig = Sql(c, $"INSERT INTO mvtlig (no_mvtmagasin, no_critmod, code_ligne) VALUES ({mm}, {critmod}, {3 << 14}) RETURNING no_mvtlig");
            Sql(c, $"INSERT INTO mvtdet (no_mvtlig, no_article, qt_cde, qt_a) VALUES ({lig}, {article}, 4, 0) RETURNING no_mvtdet");
            return mm;
        }

        [Fact]
        public void ExportWritesSedFilesStampsTagsAndAdvancesCounters()
        {
            ReplicationDaemon daemon = Daemon();
            List<string> audit = new List<string>();
            // Only log messages starting with "NF525 110" are collected; this run expects four of
            // them.
            ULogSystem journal = new ULogSystem { LogsCallback = line => { if (line.Message.StartsWith("NF525 110")) audit.Add(line.Message); } };
            ContexteReplicateur ctx = daemon.NewContexte(new ULog("cron", journal));
            var (magasin, article, critmod, code) = Article(ctx);
            long entcde = Sql(ctx, $"INSERT INTO entcde (no_magasin, maj, flag_type, date_ent) VALUES ({magasin}, 2, 0, now()) RETURNING no_entcde");
            long ligcde = Sql(ctx, $"INSERT INTO ligcde (no_entcde, no_critmod, date_liv) VALUES ({entcde}, {critmod}, '2030-05-06') RETURNING no_ligcde");
            // 5 ordered minus 1 delivered minus 1 cancelled leaves 3, which the test expects as
            // "STD000000003" in the order detail record.
            Sql(ctx, $"INSERT INTO detcde (no_ligcde, no_article, qt_cde, qt_liv, qt_ann) VALUES ({ligcde}, {article}, 5, 1, 1) RETURNING no_detcde");
            long mm = Transfert(ctx, magasin, article, critmod);
            long site = Sql(ctx, "INSERT INTO si_site (libelle) VALUES ('web') RETURNING no_si_site");
            long be = Sql(ctx, "INSERT INTO pays (libelle, codeiso) VALUES ('Belgique', '056-BE') RETURNING no_pays");
            long adresse = Sql(ctx, $"INSERT INTO adresses (adresse1, code_postal, ville, no_pays) VALUES ('2 rue', '1000', 'Bruxelles', {be}) RETURNING no_adresses");
            long membre = Sql(ctx, "INSERT INTO membre (nom, prenom) VALUES ('Durand', 'jean') RETURNING no_membre");
            // Carrier 7 matches the CodeTransPort entry added below, so the customer-order header
            // should carry "COLISSIMO".
            long cli = Sql(ctx, $"INSERT INTO si_entcdecli (no_si_site, date_cde, no_adresses, no_membre, no_si_transporteur) VALUES ({site}, now(), {adresse}, {membre}, 7) RETURNING no_si_entcdecli");
            long ligcli = Sql(ctx, $"INSERT INTO si_ligcdecli (no_si_entcdecli, no_critmod, codeligne) VALUES ({cli}, {critmod}, {2 << 14}) RETURNING no_si_ligcdecli");
            Sql(ctx, $"INSERT INTO si_detcdecli (no_si_ligcdecli, no_article, qte_cde) VALUES ({ligcli}, {article}, 2) RETURNING no_si_detcdecli");
            // Each expected number is the stored value plus one, wrapping after 999999: 0 gives 1
            // and 999999 gives 1.
            int cptArticle = Compteur(ctx, "ralvemexcptarticle") % 999999 + 1, cptCde = Compteur(ctx, "ralvemexcptcde") % 999999 + 1, cptTra = Compteur(ctx, "ralvemexcpttra") % 999999 + 1;
            string cible = Dossier();

            CronArgsRalvemex args = new CronArgsRalvemex { ExportArticle = true, ExportCde = true, ExportTranfert = true, ExportCdeClient = true, CodeSociete = "SOC", No_Magasin = magasin.ToString(), No_Si_Site = site.ToString() };
            args.URL.Path = cible;
            args.CodeTransPorts.Add(new CronArgsRalvemex.CodeTransPort { No_Transporteur = "7", Code = "COLISSIMO" });
            CronTache.CronTacheRunOutArgs result = Lance(new TacheRalvemex(), args, ctx);

            Assert.False(result.IsError, result.Message);
            string[] da = File.ReadAllLines(Path.Combine(cible, $"DA{cptArticle:000000}.Txt"));
            string[] dr = File.ReadAllLines(Path.Combine(cible, $"DR{cptCde:000000}.Txt"));
            string[] dt = File.ReadAllLines(Path.Combine(cible, $"DO{cptTra:000000}.Txt"));
            // Transfers and web customer orders both use the DO prefix and the transfer counter,
            // so the customer-order file takes the value after the transfer file.
            string[] dc = File.ReadAllLines(Path.Combine(cible, $"DO{cptTra % 999999 + 1:000000}.Txt"));
            foreach (string[] fichier in new[] { da, dr, dt, dc })
            {
                // Every file's header is 35 characters, and its last line is "F" plus the file's
                // own line count in nine digits, footer included.
                Assert.Equal(35, fichier[0].Length);
                Assert.Equal("F" + fichier.Length.ToString("000000000"), fichier.Last().Substring(0, 10));
            }
            // Record types are one letter for the header and footer and three letters for the R
            // records, hence the varying substring length.
            Assert.Equal(new[] { "D", "RAE", "RAB", "F" }, da.Select(l => l.Substring(0, l[0] == 'R' ? 3 : 1)));
            Assert.Equal(new[] { 514, 91 }, new[] { da[1].Length, da[2].Length });
            Assert.StartsWith("RAEMSOC  " + code, da[1]);
            Assert.Equal("000000030000000020000000010000000000000000012", da[1].Substring(363, 45));
            Assert.Equal(new[] { 167, 167 }, new[] { dr[1].Length, dr[2].Length });
            Assert.StartsWith("RPLSOC  RCPC" + entcde, dr[2]);
            Assert.Equal("STD000000003", dr[2].Substring(67, 12));
            Assert.Equal(new[] { "OPE", "OPC", "OPL", "OLC" }, dt.Skip(1).Take(4).Select(l => l.Substring(0, 3)));
            Assert.Equal(new[] { 536, 102, 126, 109 }, dt.Skip(1).Take(4).Select(l => l.Length));
            Assert.Equal("FR", dt[1].Substring(273, 2));
            Assert.Equal("0000003" + code, dt[3].Substring(28, 20));
            Assert.Equal(new[] { 536, 102, 126, 109 }, dc.Skip(1).Take(4).Select(l => l.Length));
            // The expected text "Jean DURAND" comes from prenom 'jean' and nom 'Durand'.
            Assert.Contains("Jean DURAND", dc[1]);
            Assert.Equal("COLISSIMO", dc[1].Substring(355, 9));
            Assert.Equal("BE", dc[1].Substring(273, 2));
            // Exported documents are stamped with a tag: "c" plus the order number, "t" plus the
            // transfer number plus 1000, and "cc" plus the customer-order number.
            Assert.Equal("c" + entcde, Texte(ctx, $"SELECT tag FROM entcde WHERE no_entcde = {entcde}"));
            Assert.Equal("t" + (mm + 1000), Texte(ctx, $"SELECT tag FROM mvtmagasin WHERE no_mvtmagasin = {mm}"));
            Assert.Equal("cc" + cli, Texte(ctx, $"SELECT tag FROM si_entcdecli WHERE no_si_entcdecli = {cli}"));
            // The transfer counter has moved twice, once for each DO file.
            Assert.Equal(new[] { cptArticle, cptCde, cptTra % 999999 + 1 }, new[] { Compteur(ctx, "ralvemexcptarticle"), Compteur(ctx, "ralvemexcptcde"), Compteur(ctx, "ralvemexcpttra") });
            Assert.Equal(4, audit.Count);

            // Déjà étiquetés et datés d'aujourd'hui : les documents ne repartent pas
            args.ExportArticle = false;
            Assert.False(Lance(new TacheRalvemex(), args, ctx).IsError);
            // Header and footer only: the order already carries its tag, so it is not written
            // again into the next DR file.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(cible, $"DR{cptCde % 999999 + 1:000000}.Txt")).Length);
        }

        private static string Ligne(string debut, string tag, string milieu, string fin)
        {
            // Builds an SED input record: the record type, "SED01", then the tag padded to 20
            // characters, then the type-specific fields.
            return debut + "SED01" + tag.PadRight(20) + milieu + fin;
        }

        [Fact]
        public void ImportAppliesScannedQuantitiesOnceAndRejectsWrongLineCount()
        {
            ReplicationDaemon daemon = Daemon();
            ContexteReplicateur ctx = daemon.NewContexte();
            var (magasin, article, critmod, code) = Article(ctx);
            long mm = Transfert(ctx, magasin, article, critmod);
            CronArgsRalvemex export = new CronArgsRalvemex { ExportTranfert = true, No_Magasin = magasin.ToString() };
            export.URL.Path = Dossier();
            // Running the export first gives the transfer the tag that the import lines must
            // quote; the tag is compared in upper case.
            Assert.False(Lance(new TacheRalvemex(), export, ctx).IsError);
            string tag = Texte(ctx, $"SELECT tag FROM mvtmagasin WHERE no_mvtmagasin = {mm}").ToUpper();

            string source = Dossier();
            File.WriteAllLines(Path.Combine(source, "DX000001.Txt"), new[] {
                Ligne("EOE", tag, new string(' ', 26), "20240102"),
                Ligne("EOL", tag, new string(' ', 7), code.PadRight(16) + "000000003"),
                "F000000003" });
            // A file whose name does not follow the SED pattern must be left alone without making
            // the run fail.
            File.WriteAllText(Path.Combine(source, "autre.txt"), "pas un fichier SED");
            CronArgsRalvemexImport args = new CronArgsRalvemexImport();
            args.URL.Path = source;
            CronTache.CronTacheRunOutArgs result = Lance(new TacheRalvemexImport(), args, ctx);

            Assert.False(result.IsError, result.Message);
            string det = $"SELECT {{0}} FROM mvtdet JOIN mvtlig USING (no_mvtlig) WHERE no_mvtmagasin = {mm}";
            Assert.Equal(3, Sql(ctx, string.Format(det, "qt_mvt")));
            Assert.Equal(2, Sql(ctx, $"SELECT maj FROM mvtmagasin WHERE no_mvtmagasin = {mm}"));
            string md5 = TemplateObjet.API.Md5Hash.HexaHash(TemplateObjet.API.Md5Hash.Hash(Path.Combine(source, "DX000001.Txt")));
            // The processed file is recorded in filecontrol by its MD5 and size; this row is what
            // lets the second run skip it.
            Assert.Equal(1, Sql(ctx, $"SELECT count(*) FROM filecontrol WHERE md5 = '{md5}' AND size = {new FileInfo(Path.Combine(source, "DX000001.Txt")).Length}"));

            // Le même fichier est ignoré ; un fichier au nombre de lignes faux est en erreur
            Sql(ctx, $"UPDATE mvtdet SET qt_mvt = 0 WHERE no_mvtlig IN (SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin = {mm}) RETURNING 0");
            // The lower-case name must still be picked up; its footer claims 5 lines where the
            // file has 2, so the line count check fails.
            File.WriteAllLines(Path.Combine(source, "dx000002.txt"), new[] { Ligne("EOL", tag, new string(' ', 7), code.PadRight(16) + "000000001"), "F000000005" });
            result = Lance(new TacheRalvemexImport(), args, ctx);

            Assert.True(result.IsError);
            Assert.Contains("dx000002.txt", result.Message);
            Assert.DoesNotContain("DX000001", result.Message);
            // Zero means neither the file already recorded nor the rejected file changed the
            // quantities.
            Assert.Equal(0, Sql(ctx, string.Format(det, "qt_mvt")));
        }

        [Fact]
        public void WithoutLicenceTheSchedulerOffersNeitherTask()
        {
            ReplicationDaemon daemon = Daemon();
            // A licence path inside a fresh folder that does not exist, so the daemon starts
            // without a licence.
            daemon.Config.LicenceFile = Path.Combine(Dossier(), "absente.xml");
            daemon.Start();
            try
            {
                // The plugin still registers both task entries with their argument types; only the
                // cron catalogue leaves them out.
                Plugin plugin = PluginManager.DefaultManager.Plugins.OfType<PlugInfos>().Single();
                PluginCronTache[] taches = plugin.Entries.OfType<PluginCronTache>().ToArray();
                Assert.Equal(new[] { typeof(TacheRalvemex), typeof(TacheRalvemexImport) }, taches.Select(t => t.TaskType));
                Assert.Equal(new[] { typeof(CronArgsRalvemex), typeof(CronArgsRalvemexImport) }, taches.Select(t => Type.GetType(t.ArgsTypeName)));
                Assert.DoesNotContain(daemon.Cron.Catalogue, t => t.Plugin == plugin);
            }
            finally
            {
                // Stopped in finally so a failed assertion does not leave the daemon running for
                // later tests.
                daemon.Stop();
            }
        }
    }
}
