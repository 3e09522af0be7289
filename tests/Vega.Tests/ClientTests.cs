/*
 * Tests the store business layer against a real database: each test inserts its own rows through
 * small SQL helpers, runs one business call, then reads the outcome back with SQL. The helpers
 * build the chain store, model, criterion, size and article, and link barcodes through critcode,
 * with random or counter-based codes so tests can share one database. The average-price tests date
 * their movements far in the future. The quarantine purge tests run inside a transaction that is
 * rolled back. The scanner-file tests post files through MAJBar and through the daemon's
 * scheduler. The last group reads a reception of one licence and imports it through a second
 * context for another licence.
 */
using System;
using System.Threading;
using norteRo.Metier.Mouvement;
using norteRo.Utilitaire;
using ralrifen_Systeme;
using RepGestionBase;
using TemplateObjet;
using Xunit;

namespace Vega.Tests
{
    /// <summary>
    /// 012 : recalcul du PAMP, purge de la quarantaine, montée des fichiers de douchette, échange de mouvements entre licences
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// Shared counter behind Unique; Interlocked.Increment keeps the values distinct when tests
        /// call it from several threads.
        /// </summary>
        private static int _Compteur;

        /// <summary>
        /// Every INSERT … RETURNING in this class goes through here, so the key of the new row
        /// comes back as a long.
        /// </summary>
        private static long Sql(ContexteMetier c, string sql)
        {
            return TestDatabase.Long(c, sql);
        }

        /// <summary>
        /// Reads the first value of the query as a decimal, so price assertions compare exact
        /// amounts such as 16.25 rather than doubles.
        /// </summary>
        private static decimal Dec(ContexteMetier c, string sql)
        {
            return Convert.ToDecimal(c.SQLReader(sql));
        }

        private static string Unique()
        {
            // The first nine digits of the tick count change slowly and are dropped, keeping the
            // fast-moving tail; the counter is appended so two calls within the same tick still
            // differ.
            return DateTime.Now.Ticks.ToString().Substring(9) + Interlocked.Increment(ref _Compteur);
        }

        /// <summary>
        /// Un magasin au code numérique unique
        /// </summary>
        private static long Magasin(ContexteMetier c, out string code)
        {
            // A random nine-digit numeric code; the inter-licence tests pass it to
            // MetaComportement.Magasins to select this store.
            code = new Random().Next(100000000, 999999999).ToString();
            return Sql(c, $"INSERT INTO magasin (code_magasin, nom) VALUES ('{code}', 'mag') RETURNING no_magasin");
        }

        private static long Critmod(ContexteMetier c)
        {
            // Each criterion gets its own model with a unique code, so two Critmod calls give two
            // separate model colours.
            long modele = Sql(c, $"INSERT INTO modele (code_modele, libelle) VALUES ('m{Unique()}', 'modele') RETURNING no_modele");
            return Sql(c, $"INSERT INTO critmod (no_modele, libelle) VALUES ({modele}, 'rouge') RETURNING no_critmod");
        }

        private static long Taille(ContexteMetier c)
        {
            // All sizes carry the label M; tests tell them apart only by their key.
            return Sql(c, "INSERT INTO libtaille (libelle) VALUES ('M') RETURNING no_libtaille");
        }

        private static long Article(ContexteMetier c, long critmod, long taille, long magasin, string prix = "pa_hc, pa, pamp, pva, pvaht", string valeurs = "8, 9, 7, 20, 16")
        {
            // The column list and values are pasted in as given, so they must match in count and
            // order; the defaults give pa_hc 8, pa 9, pamp 7, pva 20 and pvaht 16, the figures the
            // scanner-file assertions are built on.
            return Sql(c, $"INSERT INTO article (no_critmod, no_libtaille, no_magasin, {prix}) VALUES ({critmod}, {taille}, {magasin}, {valeurs}) RETURNING no_article");
        }

        /// <summary>
        /// Un code barre relié au critère et à la taille (no_critcode loin des numéros des lignes de fichier)
        /// </summary>
        private static string Code(ContexteMetier c, int type, long critmod, long taille)
        {
            string code = "c" + Unique();
            // The type argument goes into code.type: the scanner-file tests use 2 and the
            // inter-licence tests use 1.
            long no = Sql(c, $"INSERT INTO code (code, type) VALUES ('{code}', {type}) RETURNING no_code");
            // no_critcode is 5000000000000 plus the code key. This keeps it away from file line
            // numbers, like the 7000000000000-based line key of the balance price test.
            Sql(c, $"INSERT INTO critcode (no_code, no_critmod, no_libtaille, no_critcode) VALUES ({no}, {critmod}, {taille}, {5000000000000 + no})");
            return code;
        }

        #region J1 : recalcul du PAMP
        /// <summary>
        /// The dates are placed 70 years ahead and ReCalCul receives this same date. The movements
        /// of a test then sit on days 1 to 5 after it.
        /// </summary>
        private static DateTime Futur => DateTime.Now.AddYears(70);

        /// <summary>
        /// Turns a day offset into a quoted yyyy-MM-dd SQL literal; for example jours 3 gives the
        /// date three days after date.
        /// </summary>
        private static string D(DateTime date, int jours) => "'" + date.AddDays(jours).ToString("yyyy-MM-dd") + "'";

        /// <summary>
        /// Une ligne de mouvement de stock validée (t_maj = 2)
        /// </summary>
        private static long Detmvt(ContexteMetier c, long article, long magasin, int flag, int qte, decimal pa, DateTime futur, int jour)
        {
            // The day number serves as the date offset, keytlr and code_ent alike, so day 1 is the
            // earliest movement; the header is written with maj 2.
            long ent = Sql(c, $"INSERT INTO entmvt (date_ent, keytlr, no_magasin, code_ent, flag_type, maj) VALUES ({D(futur, jour)}, {jour}, {magasin}, {jour}, {flag}, 2) RETURNING no_entmvt");
            long lig = Sql(c, $"INSERT INTO ligmvt (no_entmvt) VALUES ({ent}) RETURNING no_ligmvt");
            // The price is formatted with the invariant culture so a decimal comma never reaches
            // the SQL; t_lastmodif is set to the base date itself.
            return Sql(c, $"INSERT INTO detmvt (no_ligmvt, no_article, qt_liv, pa, t_flag_type, t_maj, t_lastmodif) VALUES ({lig}, {article}, {qte}, {pa.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {flag}, 2, {D(futur, 0)}) RETURNING no_detmvt");
        }

        [Fact]
        public void ReCalCulRevaluesExitsSalesAndStoreMovementsAtTheRunningAveragePrice()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            DateTime futur = Futur;
            long mag = Magasin(c, out _);
            long art = Article(c, Critmod(c), Taille(c), mag, "pa, pamp", "10, 0");
            Detmvt(c, art, mag, 11, 10, 10, futur, 1);
            long sortie = Detmvt(c, art, mag, 130, -4, 0, futur, 2);
            Detmvt(c, art, mag, 11, 10, 20, futur, 3);
            // The sale is dated day 4, after all three stock movements, so its zero pamp must be
            // replaced by the average reached after the second entry.
            long ent = Sql(c, $"INSERT INTO entvte (no_magasin, caisse, date_vte) VALUES ({mag}, '1', {D(futur, 4)}) RETURNING no_entvte");
            long lig = Sql(c, $"INSERT INTO ligvte (no_entvte, keytlr) VALUES ({ent}, 4) RETURNING no_ligvte");
            long vente = Sql(c, $"INSERT INTO detvte (no_ligvte, no_article, qt_vte, pamp, date_vte, maj, t_lastmodif) VALUES ({lig}, {art}, 8, 0, {D(futur, 4)}, 2, {D(futur, 0)}) RETURNING no_detvte");
            // The store movement on day 5 holds a line of 2 going out (t_sens -1) with paht 0,
            // which ReCalCul must overwrite.
            long mvt = Sql(c, $"INSERT INTO mvtmagasin (no_magasin, keytlr, code_ent, soustype, datevaleur) VALUES ({mag}, 5, 5, 0, {D(futur, 5)}) RETURNING no_mvtmagasin");
            long mlig = Sql(c, $"INSERT INTO mvtlig (no_mvtmagasin) VALUES ({mvt}) RETURNING no_mvtlig");
            long transfert = Sql(c, $"INSERT INTO mvtdet (no_mvtlig, no_article, qt_mvt, t_sens, paht, t_datevaleur, t_typeent, t_maj, t_lastmodif) VALUES ({mlig}, {art}, 2, -1, 0, {D(futur, 5)}, 64, 2, {D(futur, 0)}) RETURNING no_mvtdet");

            // One pass revalues the exit, the sale line, the transfer line and the article.
            new MetierPATemporel().ReCalCul(c, futur);

            // 10 à 10 ; -4 à 10 ; 10 à 20 : 16 pour 260 ; vente de 8 à 16,25 ; transfert de 2 à 16,25
            Assert.Equal(10m, Dec(c, $"SELECT pa FROM detmvt WHERE no_detmvt = {sortie}"));
            Assert.Equal(16.25m, Dec(c, $"SELECT pamp FROM detvte WHERE no_detvte = {vente}"));
            Assert.Equal(16.25m, Dec(c, $"SELECT paht FROM mvtdet WHERE no_mvtdet = {transfert}"));
            Assert.Equal(16.25m, Dec(c, $"SELECT pamp FROM article WHERE no_article = {art}"));
            // Only pamp is recomputed on the article; the purchase price pa keeps the 10 it was
            // inserted with.
            Assert.Equal(10m, Dec(c, $"SELECT pa FROM article WHERE no_article = {art}"));
        }

        [Fact]
        public void ReCalCulKeepsAnExitBeyondTheStockUntilTheNextEntry()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            DateTime futur = Futur;
            long mag = Magasin(c, out _);
            long art = Article(c, Critmod(c), Taille(c), mag, "pa, pamp", "10, 0");
            Detmvt(c, art, mag, 11, 5, 10, futur, 1);
            // This exit of 8 exceeds the 5 in stock, so it cannot be valued from the stock on
            // hand; the assertion expects the average after the day-3 entry.
            long sortie = Detmvt(c, art, mag, 130, -8, 0, futur, 2);
            Detmvt(c, art, mag, 11, 10, 16, futur, 3);

            new MetierPATemporel().ReCalCul(c, futur);

            // la sortie attend l'entrée : 15 pour 210, soit 14 ; il reste 7 pour 98
            Assert.Equal(14m, Dec(c, $"SELECT pa FROM detmvt WHERE no_detmvt = {sortie}"));
            // The article's pamp is that same 14, since the remaining 7 units are worth 98.
            Assert.Equal(14m, Dec(c, $"SELECT pamp FROM article WHERE no_article = {art}"));
        }

        [Fact]
        public void ReCalCulWithoutRFKeepsTheSupplierReturnPriceAndCountsItInTheAverage()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            DateTime futur = Futur;
            long mag = Magasin(c, out _);
            long art = Article(c, Critmod(c), Taille(c), mag, "pa, pamp", "10, 0");
            Detmvt(c, art, mag, 11, 10, 10, futur, 1);
            // Flag 134 is the supplier return of the test name: 2 units going out at their own
            // price of 7 rather than at the average.
            long rf = Detmvt(c, art, mag, 134, -2, 7, futur, 2);
            long sortie = Detmvt(c, art, mag, 130, -3, 0, futur, 3);

            // With the third argument false the return keeps its price and takes 2 × 7 = 14 out of
            // the stock value, so 8 units remain worth 86.
            new MetierPATemporel().ReCalCul(c, futur, false);

            // 10 à 10 puis -2 à 7 : 8 pour 86, la sortie à 10,75
            Assert.Equal(7m, Dec(c, $"SELECT pa FROM detmvt WHERE no_detmvt = {rf}"));
            // The following exit is valued at 86 / 8 = 10.75, and the article ends at that
            // average.
            Assert.Equal(10.75m, Dec(c, $"SELECT pa FROM detmvt WHERE no_detmvt = {sortie}"));
            Assert.Equal(10.75m, Dec(c, $"SELECT pamp FROM article WHERE no_article = {art}"));
        }
        #endregion

        #region J2 : purge de la quarantaine
        /// <summary>
        /// SQL expression for a date two months back, beyond the one-month limit the purge test
        /// relies on.
        /// </summary>
        private const string Vieux = "now() - interval '2 months'";

        /// <summary>
        /// Dans une transaction annulée à la fin : les opérations différées des autres y sont masquées
        /// </summary>
        private static void EnTransaction(Action<ContexteReplicateur> test)
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            c.Transaction();
            try
            {
                // Pending operations (flag 2) left by other tests are set to 1 inside this
                // transaction, so Delete does not wait on them; the rollback restores them.
                c.SQLCmd("UPDATE operations SET flag = 1 WHERE flag = 2");
                test(c);
            }
            finally
            {
                // The rollback also removes every row the test inserted, even when an assertion
                // inside test throws.
                c.RollBack();
            }
        }

        [Fact]
        public void DeleteRemovesQuarantinedRowsOlderThanAMonthWithTheirChildrenAndKeepsTheRest()
        {
            EnTransaction(c =>
            {
                // An old quarantined reception with one line and one detail: the header and both
                // children must be removed.
                long vieux = Sql(c, $"INSERT INTO entmvt (quarantaine, t_lastmodif) VALUES (1, {Vieux}) RETURNING no_entmvt");
                long ligne = Sql(c, $"INSERT INTO ligmvt (no_entmvt) VALUES ({vieux}) RETURNING no_ligmvt");
                Sql(c, $"INSERT INTO detmvt (no_ligmvt, t_maj) VALUES ({ligne}, 2) RETURNING no_detmvt");
                // Quarantined but without a t_lastmodif value, so the column default applies; the
                // test expects this row kept.
                long recent = Sql(c, "INSERT INTO entmvt (quarantaine) VALUES (1) RETURNING no_entmvt");
                // Old but not in quarantine (0), so it must be kept as well.
                long actif = Sql(c, $"INSERT INTO entmvt (quarantaine, t_lastmodif) VALUES (0, {Vieux}) RETURNING no_entmvt");
                // An old quarantined scanner file with one code line, purged together.
                long fichier = Sql(c, $"INSERT INTO entrecbar (quarantaine, t_lastmodif) VALUES (1, {Vieux}) RETURNING no_entrecbar");
                Sql(c, $"INSERT INTO reccode (no_entrecbar) VALUES ({fichier}) RETURNING no_reccode");
                // An old quarantined store movement four levels deep (mvtent, mvtmagasin, mvtlig,
                // mvtdet); every level must disappear.
                long mvtent = Sql(c, $"INSERT INTO mvtent (quarantaine, t_lastmodif) VALUES (1, {Vieux}) RETURNING no_mvtent");
                long mvt = Sql(c, $"INSERT INTO mvtmagasin (no_mvtent) VALUES ({mvtent}) RETURNING no_mvtmagasin");
                long lig = Sql(c, $"INSERT INTO mvtlig (no_mvtmagasin) VALUES ({mvt}) RETURNING no_mvtlig");
                long det = Sql(c, $"INSERT INTO mvtdet (no_mvtlig) VALUES ({lig}) RETURNING no_mvtdet");

                MetierSuppressionBASE.Delete(c);

                Assert.Equal(0, Sql(c, $"SELECT count(*) FROM entmvt WHERE no_entmvt = {vieux}"));
                Assert.Equal(2, Sql(c, $"SELECT count(*) FROM entmvt WHERE no_entmvt IN ({recent}, {actif})"));
                // The counts are summed so one assertion covers four tables; any surviving row
                // makes the total non-zero.
                Assert.Equal(0, Sql(c, $"SELECT (SELECT count(*) FROM entrecbar WHERE no_entrecbar = {fichier}) + (SELECT count(*) FROM reccode WHERE no_entrecbar = {fichier}) " +
                    $"+ (SELECT count(*) FROM ligmvt WHERE no_entmvt = {vieux}) + (SELECT count(*) FROM detmvt WHERE no_ligmvt = {ligne})"));
                Assert.Equal(0, Sql(c, $"SELECT (SELECT count(*) FROM mvtent WHERE no_mvtent = {mvtent}) + (SELECT count(*) FROM mvtmagasin WHERE no_mvtmagasin = {mvt}) " +
                    $"+ (SELECT count(*) FROM mvtlig WHERE no_mvtlig = {lig}) + (SELECT count(*) FROM mvtdet WHERE no_mvtdet = {det})"));
            });
        }

        [Fact]
        public void DeleteWaitsWhileDeferredOperationsRemain()
        {
            EnTransaction(c =>
            {
                // A pending operation inserted after EnTransaction cleared the others; while it
                // exists, Delete must leave the old quarantined row in place.
                Sql(c, "INSERT INTO operations (flag) VALUES (2)");
                long vieux = Sql(c, $"INSERT INTO entmvt (quarantaine, t_lastmodif) VALUES (1, {Vieux}) RETURNING no_entmvt");

                MetierSuppressionBASE.Delete(c);

                Assert.Equal(1, Sql(c, $"SELECT count(*) FROM entmvt WHERE no_entmvt = {vieux}"));
            });
        }
        #endregion

        #region J3 : fichiers de douchette
        /// <summary>
        /// Le document créé par la montée du fichier : l'entmvt qui porte son libellé
        /// </summary>
        private static long Document(ContexteMetier c, string libelle)
        {
            // The lookup is by label, which is why each test gives its file a label made unique by
            // Unique.
            return Sql(c, $"SELECT no_entmvt FROM entmvt WHERE libelle = '{libelle}'");
        }

        private static string Detail(ContexteMetier c, long entmvt, long article)
        {
            // Joins the details of the document to their lines and renders quantity, pa_hc, pa,
            // pv, flag and maj separated by spaces. When no detail matches, the result is empty,
            // as the skipped-line assertion shows.
            return Convert.ToString(c.SQLReader($"SELECT d.qt_liv || ' ' || d.pa_hc || ' ' || d.pa || ' ' || d.pv || ' ' || d.t_flag_type || ' ' || d.t_maj FROM detmvt d JOIN ligmvt USING(no_ligmvt) WHERE no_entmvt = {entmvt} AND no_article = {article}"));
        }

        [Fact]
        public void MAJBarTurnsAReceptionFileIntoAValidatedReceptionPerModelColour()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long mag = Magasin(c, out _);
            // Two model colours and two sizes, but only three articles: colour b has no article in
            // size m.
            long a = Critmod(c), b = Critmod(c), s = Taille(c), m = Taille(c);
            long as_ = Article(c, a, s, mag), am = Article(c, a, m, mag), bs = Article(c, b, s, mag);
            string libelle = "rec" + Unique();
            // The file carries coef_pa 1.5 and maj -1; the assertions show it becomes maj 2 and
            // quarantined once posted.
            long fichier = Sql(c, $"INSERT INTO entrecbar (libelle, no_magasin, date, coef_pa, maj, flag) VALUES ('{libelle}', {mag}, '2026-03-02', 1.5, -1, 0) RETURNING no_entrecbar");
            // The lines for as_ and bs have zero prices, so the article's prices are used; the
            // line for am gives pa 12 and pv 25 explicitly.
            Sql(c, $"INSERT INTO reccode (no_entrecbar, code, qte_d, pa, pv) VALUES ({fichier}, '{Code(c, 2, a, s)}', 3, 0, 0), ({fichier}, '{Code(c, 2, a, m)}', 2, 12, 25), ({fichier}, '{Code(c, 2, b, s)}', 4, 0, 0)");

            // The first argument selects the kind of file; these tests use rec, mvt, reccde and
            // prix.
            MetierEntrer.MAJBar("rec", c, fichier, false, null);

            long doc = Document(c, libelle);
            // The document is a reception (flag 11), already validated (maj 2), and keeps the
            // coefficient of the file.
            Assert.Equal("11 2 1.5", Convert.ToString(c.SQLReader($"SELECT flag_type || ' ' || maj || ' ' || coef_pa FROM entmvt WHERE no_entmvt = {doc} AND no_magasin = {mag}")));
            // One line per model colour: the two sizes of a share a line and b has its own.
            Assert.Equal(2, Sql(c, $"SELECT count(*) FROM ligmvt WHERE no_entmvt = {doc}"));
            // Worked example: zero prices fall back to the article's pa_hc 8 and pva 20, and pa is
            // 8 × 1.5 = 12.0.
            Assert.Equal("3 8 12.0 20 11 2", Detail(c, doc, as_));
            // The file's own pa 12 becomes pa_hc, pa is 12 × 1.5 = 18.0, and pv 25 comes from the
            // file.
            Assert.Equal("2 12 18.0 25 11 2", Detail(c, doc, am));
            Assert.Equal("4 8 12.0 20 11 2", Detail(c, doc, bs));
            // After posting, the file is marked maj 2 and quarantined, which makes it a candidate
            // for the purge tested above.
            Assert.Equal("2 1", Convert.ToString(c.SQLReader($"SELECT maj || ' ' || quarantaine FROM entrecbar WHERE no_entrecbar = {fichier}")));
        }

        [Fact]
        public void MAJBarPostsAReturnFileAsNegativeQuantitiesAtPAMPAndSkipsLinesAlreadyPosted()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long mag = Magasin(c, out _);
            long a = Critmod(c), s = Taille(c), m = Taille(c);
            long as_ = Article(c, a, s, mag), am = Article(c, a, m, mag);
            string libelle = "ret" + Unique();
            long fichier = Sql(c, $"INSERT INTO entmvtbar (libelle, no_magasin, date, maj, flag) VALUES ('{libelle}', {mag}, '2026-03-02', -1, 1) RETURNING no_entmvtbar");
            // The first line has maj 0 and is still to be posted; the second already has maj 2 and
            // must be skipped.
            Sql(c, $"INSERT INTO mvtcode (no_entmvtbar, code, qte_d, maj) VALUES ({fichier}, '{Code(c, 2, a, s)}', 3, 0), ({fichier}, '{Code(c, 2, a, m)}', 5, 2)");

            MetierEntrer.MAJBar("mvt", c, fichier, false, null);

            long doc = Document(c, libelle);
            // The return goes out as -3 at the article's pamp of 7 for both pa_hc and pa, with pv
            // 20 from pva and flag 130.
            Assert.Equal("-3 7 7 20 130 2", Detail(c, doc, as_));
            // The line already posted produces no detail at all.
            Assert.Equal("", Detail(c, doc, am));
        }

        [Fact]
        public void MAJBarPostsAReceptionOnOrdersFile()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long mag = Magasin(c, out _);
            long a = Critmod(c), s = Taille(c);
            long art = Article(c, a, s, mag);
            string libelle = "rcde" + Unique();
            long fichier = Sql(c, $"INSERT INTO entrecbar (libelle, no_magasin, date, coef_pa, maj, flag) VALUES ('{libelle}', {mag}, '2026-03-02', 1.5, -1, 0) RETURNING no_entrecbar");
            // A validated order of 10 units of the article, tied to the file through lienrecbar so
            // the reception is posted against it.
            long cde = Sql(c, $"INSERT INTO entcde (no_magasin, flag_type, maj) VALUES ({mag}, 0, 2) RETURNING no_entcde");
            long ligcde = Sql(c, $"INSERT INTO ligcde (no_entcde, no_critmod) VALUES ({cde}, {a}) RETURNING no_ligcde");
            long detcde = Sql(c, $"INSERT INTO detcde (no_ligcde, no_article, qt_cde) VALUES ({ligcde}, {art}, 10) RETURNING no_detcde");
            Sql(c, $"INSERT INTO lienrecbar (no_entrecbar, no_entcde) VALUES ({fichier}, {cde})");
            Sql(c, $"INSERT INTO reccode (no_entrecbar, code, qte_d, pa, pv) VALUES ({fichier}, '{Code(c, 2, a, s)}', 6, 0, 0)");

            MetierEntrer.MAJBar("reccde", c, fichier, false, null);

            // une réception validée, liée à la commande, dont la ligne est livrée de 6
            long doc = Document(c, libelle);
            // The reception carries the order's key and flag 1 rather than the 11 of a free
            // reception, with maj 2 and coefficient 1.5.
            Assert.Equal($"{cde} 1 2 1.5", Convert.ToString(c.SQLReader($"SELECT no_entcde || ' ' || flag_type || ' ' || maj || ' ' || coef_pa FROM entmvt WHERE no_entmvt = {doc}")));
            Assert.Equal("6 8 12.0 20 1 2", Detail(c, doc, art));
            // Posting also records the 6 delivered units on the order detail.
            Assert.Equal(6, Sql(c, $"SELECT qt_liv FROM detcde WHERE no_detcde = {detcde}"));
        }

        [Fact]
        public void MAJBarPostsAPriceChangeFileWithoutBalanceHeader()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long mag = Magasin(c, out _);
            long a = Critmod(c), s = Taille(c);
            long art = Article(c, a, s, mag);
            string libelle = "prix" + Unique();
            // No no_soldeentete is set, so the file is posted as a plain price change.
            long fichier = Sql(c, $"INSERT INTO entprixbar (libelle, no_magasin, date, maj, flag) VALUES ('{libelle}', {mag}, '2026-03-02', -1, 0) RETURNING no_entprixbar");
            Sql(c, $"INSERT INTO prixcode (no_entprixbar, code, pv) VALUES ({fichier}, '{Code(c, 2, a, s)}', 33) RETURNING no_prixcode");

            MetierEntrer.MAJBar("prix", c, fichier, false, null);

            // Quantity 0, pa_hc and pa both at the article's pa_hc 8, pv 33 from the file, flag
            // 256.
            Assert.Equal("0 8 8 33 256 2", Detail(c, Document(c, libelle), art));
        }

        [Fact]
        public void MAJBarPostsAPriceFileOnABalanceWithTheSplitCodeOfTheSameLevel()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long mag = Magasin(c, out _);
            long a = Critmod(c), s = Taille(c);
            Article(c, a, s, mag);
            string code = Code(c, 2, a, s);
            // Key of the code row that Code created, the split code the test name refers to.
            long split = Sql(c, $"SELECT no_code FROM code WHERE code = '{code}'");
            long solde = Sql(c, "INSERT INTO soldeentete DEFAULT VALUES RETURNING no_soldeentete");
            Sql(c, $"INSERT INTO soldemagasin (no_soldeentete, no_magasin) VALUES ({solde}, {mag}) RETURNING no_soldemagasin");
            // The balance header has a store entry for this store, and the price file is attached
            // to that balance.
            long fichier = Sql(c, $"INSERT INTO entprixbar (libelle, no_magasin, date, maj, flag, no_soldeentete) VALUES ('solde', {mag}, '2026-03-02', -1, 0, {solde}) RETURNING no_entprixbar");
            // le code figure deux fois : le code éclaté et celui qui porte le numéro de la ligne du fichier
            long ligne = Sql(c, $"INSERT INTO prixcode (no_prixcode, no_entprixbar, code, pv) VALUES ({7000000000000 + split}, {fichier}, '{code}', 33) RETURNING no_prixcode");
            // A second code row with the same text, type 0, whose key is the file line key
            // 7000000000000 plus the split key inserted just above.
            Sql(c, $"INSERT INTO code (no_code, code, type) VALUES ({ligne}, '{code}', 0) RETURNING no_code");

            MetierEntrer.MAJBar("prix", c, fichier, false, null);

            // After posting, that second code row points to the split code through no_codetaille
            // and is marked maj 2.
            Assert.Equal($"{split} 2", Convert.ToString(c.SQLReader($"SELECT no_codetaille || ' ' || maj FROM code WHERE no_code = {ligne}")));
        }

        [Fact]
        public void TheServerPurgesAtStartAndItsSchedulerPostsPendingScannerFilesWithoutLicence()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            // Inserted outside any transaction, so the daemon's purge at start sees this old
            // quarantined row and must remove it.
            long vieux = Sql(c, $"INSERT INTO entmvt (quarantaine, t_lastmodif) VALUES (1, {Vieux}) RETURNING no_entmvt");
            long mag = Magasin(c, out _);
            long a = Critmod(c), s = Taille(c);
            long art = Article(c, a, s, mag);
            string libelle = "cron" + Unique();
            // Coefficient 1, so the expected pa equals the article's pa_hc of 8.
            long fichier = Sql(c, $"INSERT INTO entrecbar (libelle, no_magasin, date, coef_pa, maj, flag) VALUES ('{libelle}', {mag}, '2026-03-02', 1, -1, 0) RETURNING no_entrecbar");
            Sql(c, $"INSERT INTO reccode (no_entrecbar, code, qte_d, pa, pv) VALUES ({fichier}, '{Code(c, 2, a, s)}', 4, 0, 0)");
            // Registers the scanner-file task with the scheduler by class name.
            long tache = Sql(c, "INSERT INTO cron_tache (tache) VALUES ('norteRo.Utilitaire.TacheMAJBar') RETURNING no_cron_tache");
            // With a one-hour period the test does not wait for the timer; RunDue below runs the
            // due tasks directly.
            ReplicationDaemon daemon = new ReplicationDaemon(new ReplicationDaemon.DaemonConfig { DbUrl = TestDatabase.Url.ToString(), Port = 0, WebPort = 0, CronSeconds = 3600 });
            daemon.Start();
            try
            {
                // Waits until the purge run at start has removed the old row.
                TestDatabase.Attend(() => Sql(c, $"SELECT count(*) FROM entmvt WHERE no_entmvt = {vieux}") == 0 ? "" : null);
                daemon.Cron.RunDue();
                Assert.Equal("4 8 8 20 11 2", Detail(c, Document(c, libelle), art));
                // Exactly one history row without error for this task.
                Assert.Equal(1, Sql(c, $"SELECT count(*) FROM cron_historique WHERE no_cron_tache = {tache} AND NOT iserror"));
            }
            finally
            {
                daemon.Stop();
                // The task row is deleted so no later scheduler run picks it up.
                Sql(c, $"DELETE FROM cron_tache WHERE no_cron_tache = {tache}");
            }
        }

        [Fact]
        public void ASchedulerPassageStillRunningIsNotStartedAgainByTheNextTick()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long tache = Sql(c, "INSERT INTO cron_tache (tache) VALUES ('norteRo.Utilitaire.TacheMAJBar') RETURNING no_cron_tache");
            // A one-second period gives several ticks during the three-second sleep below.
            ReplicationDaemon daemon = new ReplicationDaemon(new ReplicationDaemon.DaemonConfig { DbUrl = TestDatabase.Url.ToString(), Port = 0, WebPort = 0, CronSeconds = 1 });
            try
            {
                // la ligne de la tâche verrouillée : le premier passage attend d'en avancer la date pendant que les secondes passent
                using (ContexteReplicateur verrou = TestDatabase.Contexte())
                {
                    verrou.Transaction();
                    // A separate transaction holds the task's row lock, so the first passage
                    // blocks when it tries to move the task's next date.
                    verrou.SQLReader($"SELECT 1 FROM cron_tache WHERE no_cron_tache = {tache} FOR UPDATE");
                    daemon.Start();
                    Thread.Sleep(3000);
                }
                // Once the locking context has been disposed, the passage must finish and push
                // prochaine past now.
                TestDatabase.Attend(() => Sql(c, $"SELECT count(*) FROM cron_tache WHERE no_cron_tache = {tache} AND prochaine > now()") == 1 ? "" : null);
                // A further half second gives any extra tick the chance to add a history row.
                Thread.Sleep(500);
                // A single history row: ticks that came while the first passage was blocked did
                // not start another one.
                Assert.Equal(1, Sql(c, $"SELECT count(*) FROM cron_historique WHERE no_cron_tache = {tache}"));
            }
            finally
            {
                daemon.Stop();
                Sql(c, $"DELETE FROM cron_tache WHERE no_cron_tache = {tache}");
            }
        }
        #endregion

        #region J4 : mouvements entre licences
        /// <summary>
        /// Une réception validée de la licence L-TEST, dont le fournisseur et la collection sont partagés avec L-DEST
        /// </summary>
        private static void Reception(ContexteMetier c, long magasin, long article, long keytlr, out long fournisseur, out long collection)
        {
            // The supplier's tagmeta starts with L-DEST and the collection gets a unique COL- tag,
            // so both are known on the destination side.
            fournisseur = Sql(c, $"INSERT INTO fournisseur (tagmeta) VALUES ('L-DEST:{Unique()}') RETURNING no_fournisseur");
            collection = Sql(c, $"INSERT INTO collection (libelle, tagmeta) VALUES ('ete', 'COL-{Unique()}') RETURNING no_collection");
            // A reception (flag 11) already validated (maj 2), identified by the given keytlr.
            long ent = Sql(c, $"INSERT INTO entmvt (no_magasin, no_fournisseur, no_collection, date_ent, flag_type, maj, keytlr, libelle, tag) " +
                $"VALUES ({magasin}, {fournisseur}, {collection}, '2026-03-02', 11, 2, {keytlr}, 'recep', 't1') RETURNING no_entmvt");
            long lig = Sql(c, $"INSERT INTO ligmvt (no_entmvt) VALUES ({ent}) RETURNING no_ligmvt");
            // 5 units at pa_hc 8, pa 9 and pv 21, the prices copied when the movement's own prices
            // are kept.
            Sql(c, $"INSERT INTO detmvt (no_ligmvt, no_article, qt_liv, pa_hc, pa, pv) VALUES ({lig}, {article}, 5, 8, 9, 21)");
        }

        private static ContexteReplicateur Destination()
        {
            // A context for licence L-DEST on a new pool of the same test database; Copie reads
            // the copies back through the source context.
            return new ContexteReplicateur(new ProgressTraitment(), TestDatabase.NewPool(), new IOLicence.IOLicence { LicenceID = "L-DEST" }, 8);
        }

        private static string Copie(ContexteMetier c, string tag)
        {
            // string_agg joins one segment per detail with ';', so a second copy would show up as
            // a second segment.
            return Convert.ToString(c.SQLReader($"SELECT string_agg(e.no_magasin || ' ' || e.no_fournisseur || ' ' || e.no_collection || ' ' || e.flag_type || ' ' || e.maj || ' ' || d.qt_liv || ' ' || d.pa_hc || ' ' || d.pa || ' ' || d.pv, ';') " +
                $"FROM entmvt e JOIN ligmvt USING(no_entmvt) JOIN detmvt d USING(no_ligmvt) WHERE e.tagmeta = '{tag}'"));
        }

        [Fact]
        public void MouvementCopiesAnUntransferredReceptionIntoTheOtherLicenceOnce()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long mag = Magasin(c, out string code);
            long a = Critmod(c), s = Taille(c);
            // The article's prices 5, 6 and 30 differ from the reception's 8, 9 and 21, so the
            // assertion shows which source the copy used.
            long art = Article(c, a, s, mag, "pa_hc, pa, pva", "5, 6, 30");
            Code(c, 1, a, s);
            // A keytlr from the tick count, which must reappear in the tag as L-TEST:K followed by
            // the number.
            long keytlr = DateTime.Now.Ticks;
            Reception(c, mag, art, keytlr, out long fournisseur, out long collection);

            // A null previous tag starts from the beginning, giving the first reception of the
            // store not yet transferred to L-DEST.
            MetierEntrer.Mouvement mvt = MetierEntrer.Mouvement.GetMouvement(c, new MetaCentral.MetaComportement { Magasins = { code } }, null, "L-DEST");
            Assert.Equal("L-TEST:K" + keytlr, mvt.TagMeta);
            ContexteReplicateur destination = Destination();
            MetierEntrer.Mouvement.ImportationMouvement(destination, mvt);
            // The second import of the same movement must not add a copy.
            MetierEntrer.Mouvement.ImportationMouvement(destination, mvt);

            // une seule copie, validée ; en Meta, les prix sont ceux de l'article de la destination
            Assert.Equal($"{mag} {fournisseur} {collection} 11 2 5 5 6 30", Copie(c, mvt.TagMeta));
        }

        [Fact]
        public void MouvementReadsALabelWithTheCancelWordButNoDocumentNumber()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long mag = Magasin(c, out string code);
            long a = Critmod(c), s = Taille(c);
            long art = Article(c, a, s, mag);
            Code(c, 1, a, s);
            long keytlr = DateTime.Now.Ticks;
            Reception(c, mag, art, keytlr, out _, out _);
            // A label containing the cancel word but no document number; GetMouvement must return
            // it unchanged.
            c.SQLCmd($"UPDATE entmvt SET libelle = 'Annulation : voir-fiche' WHERE keytlr = {keytlr}");

            Assert.Equal("Annulation : voir-fiche", MetierEntrer.Mouvement.GetMouvement(c, new MetaCentral.MetaComportement { Magasins = { code } }, null, "L-DEST").Libelle);
        }

        [Fact]
        public void MouvementResumesAfterTheLastTagAndCopiesPricesOutsideMeta()
        {
            ContexteReplicateur c = TestDatabase.Contexte();
            long mag = Magasin(c, out string code);
            long a = Critmod(c), s = Taille(c);
            long art = Article(c, a, s, mag, "pa_hc, pa, pva", "5, 6, 30");
            Code(c, 1, a, s);
            long keytlr = DateTime.Now.Ticks;
            Reception(c, mag, art, keytlr + 1, out long f2, out long c2);
            // The later keytlr is inserted first, yet the assertions show the movements come back
            // with the smaller keytlr first.
            Reception(c, mag, art, keytlr, out _, out _);
            MetaCentral.MetaComportement magasins = new MetaCentral.MetaComportement { Magasins = { code } };

            // The first call's tag becomes the resume point of the second.
            string premier = MetierEntrer.Mouvement.GetMouvement(c, magasins, null, "L-DEST").TagMeta;
            MetierEntrer.Mouvement mvt = MetierEntrer.Mouvement.GetMouvement(c, magasins, premier, "L-DEST");
            Assert.Equal("L-TEST:K" + (keytlr + 1), mvt.TagMeta);
            // Once the last reception has been read, GetMouvement returns null.
            Assert.Null(MetierEntrer.Mouvement.GetMouvement(c, magasins, mvt.TagMeta, "L-DEST"));

            // With false the prices are not replaced: the reception's own 8, 9 and 21 are copied,
            // as the assertion shows.
            MetierEntrer.Mouvement.ImportationMouvement(Destination(), mvt, false);

            Assert.Equal($"{mag} {f2} {c2} 11 2 5 8 9 21", Copie(c, mvt.TagMeta));
        }
        #endregion
    }
}
