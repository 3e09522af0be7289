/*
 * Runs business objects and ready-made instructions through the replication engine against the
 * test database, then checks the rows produced. Run packs instructions into a single Operation,
 * executes it in a ContexteReplicateur and returns the NoReturns that give, for each table, the
 * key generated. Read lends a SQLDirectReader on the context's pool to a callback so objects can
 * load themselves, and Insert runs a statement whose single returned value becomes a long. Rows
 * are seeded with plain SQL, written through InstructionWrite or the Add, Update and Delete
 * helpers, and read back with SQLReader or TestDatabase.Long.
 */
using System;
using System.Linq;
using GestionBase;
using GestionBase.ClassWrite;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using Xunit;

namespace Vega.Tests
{
    public class ReplicationTests
    {
        private static NoReturns Run(ContexteMetier contexte, Instructions instructions)
        {
            // All instructions passed in go into one Operation, so they run together and the
            // returned NoReturns holds the keys generated by every one of them.
            Operation operation = new Operation();
            operation.Instructions.Add(instructions);
            return operation.TraitementOperation(contexte, null, OperationWay.Execute);
        }

        private static NoReturns Run(ContexteMetier contexte, params Instruction[] instructions)
        {
            Instructions list = new Instructions();
            list.AddRange(instructions);
            return Run(contexte, list);
        }

        private static T Read<T>(ContexteMetier contexte, Func<SQLDirectReader, T> read)
        {
            T result = default(T);
            // The reader is created without a query. Execute hands it to RawTraitement, where the
            // callback does its own reading and its result is captured for return.
            SQLDirectReader source = new SQLDirectReader(contexte.Pool);
            source.RawTraitement += reader => result = read(reader);
            source.Execute(contexte.ProgressTraitment);
            return result;
        }

        /// <summary>
        /// Expects a statement that yields one value convertible to long, typically an INSERT with
        /// RETURNING.
        /// </summary>
        private static long Insert(ContexteMetier contexte, string sql)
        {
            return TestDatabase.Long(contexte, sql);
        }

        [Fact]
        public void ModeleReadsItsJoinsAndItsCritmods()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            long sf = Insert(contexte, "INSERT INTO sous_famille (libelle) VALUES ('pulls') RETURNING no_sous_famille");
            long cat = Insert(contexte, "INSERT INTO categorie1 (libelle) VALUES ('hiver') RETURNING no_categorie1");
            // The model is linked to a sub-family and a category. Its integer array volume is
            // written as a SQL array literal, where the doubled braces escape the braces of the
            // interpolated string.
            long modele = Insert(contexte, $"INSERT INTO modele (libelle, code_modele, no_sous_famille, no_categorie1, volume) VALUES ('pull', 'p1', {sf}, {cat}, '{{1,2,3}}') RETURNING no_modele");
            long niveau = Insert(contexte, "INSERT INTO niveau1 (libelle) VALUES ('rouge') RETURNING no_niveau1");
            long rouge = Insert(contexte, $"INSERT INTO critmod (no_modele, libelle, no_niveau1) VALUES ({modele}, 'rouge', {niveau}) RETURNING no_critmod");
            // The second criterion has no level, and only the red one gets an article with a last
            // sale date, so the two loaded criteria differ in both respects.
            Insert(contexte, $"INSERT INTO critmod (no_modele, libelle) VALUES ({modele}, 'bleu') RETURNING no_critmod");
            Insert(contexte, $"INSERT INTO article (no_critmod, derniere_date_vte) VALUES ({rouge}, '2026-03-04') RETURNING no_article");

            // CreateModele loads the model from the reader with its joined sub-family and category
            // and all of its criteria.
            SModele lu = Read(contexte, source => SModele.CreateModele(modele.ToString(), source));
            Assert.True(lu.ReadOk());
            Assert.Equal("pull", lu.Libelle);
            // A model without a brand reports the %nil% marker as its brand key.
            Assert.Equal("%nil%", lu.No_Marque);
            Assert.Equal(new[] { 1, 2, 3 }, lu.Volume);
            Assert.Equal("pulls", lu.Sous_Famille.Libelle);
            Assert.Equal("hiver", lu.Categorie1.Libelle);
            Assert.Equal(2, lu.CritMods.Count);
            SCritMod critRouge = lu.CritMods.Single(c => c.Libelle == "rouge");
            Assert.Equal("rouge", critRouge.Niveau1.Libelle);
            // A criterion with no delivery reads as DateTime.MinValue, while its last sale date
            // comes from the article row inserted above.
            Assert.Equal(DateTime.MinValue, critRouge.Premiere_Date_Liv);
            Assert.Equal(new DateTime(2026, 3, 4), critRouge.DerDateVte);

            // A key that matches no row makes ReadOk false rather than throwing.
            Assert.False(Read(contexte, source => TSous_Famille.CreateToSousFamille("-1", source)).ReadOk());
        }

        [Fact]
        public void NewModeleInsertsItsRowsAndEditedThemeUpdatesOnlyItsRow()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            long theme = Insert(contexte, "INSERT INTO theme (libelle) VALUES ('ete') RETURNING no_theme");
            long autre = Insert(contexte, "INSERT INTO theme (libelle) VALUES ('autre') RETURNING no_theme");

            // The new model carries a new category, one criterion and a link to an existing theme.
            // InstructionWrite turns all of these into inserts, whose keys come back in one
            // NoReturns.
            SModele modele = new SModele { Libelle = "robe", Code_Modele = "R1" };
            // The GUID keeps the category label unique across runs.
            modele.Categorie1.Libelle = "nouvelle categorie " + Guid.NewGuid();
            SCritMod crit = new SCritMod { Libelle = "vert" };
            modele.CritMods.Add(crit);
            modele.ThemeModeles.Add(new TThemeModele(theme.ToString(), "ete"));

            NoReturns keys = Run(contexte, modele.InstructionWrite());
            string no = keys.ReturnNoReturn("modele").Value;
            Assert.Equal("robe", contexte.SQLReader($"SELECT libelle FROM modele WHERE no_modele = {no}"));
            // The model row must point at the key returned for categorie1, which shows that the
            // generated key was passed on to the dependent insert.
            Assert.Equal(keys.ReturnNoReturn("categorie1").Value, Convert.ToString(contexte.SQLReader($"SELECT no_categorie1 FROM modele WHERE no_modele = {no}")));
            Assert.Equal(keys.ReturnNoReturn("critmod").Value, Convert.ToString(contexte.SQLReader($"SELECT no_critmod FROM critmod WHERE no_modele = {no} AND libelle = 'vert'")));
            Assert.Equal(theme, contexte.SQLReader($"SELECT no_theme FROM thememodele WHERE no_modele = {no}"));

            // A theme loaded through Read and then given a new label produces exactly one
            // InstructionUpdate. Running it changes that row and leaves the other theme as it was.
            TTheme edite = Read(contexte, source => { TTheme t = new TTheme { Traitment = source }; t.Read($"theme.no_theme = {theme}"); return t; });
            edite.Libelle = "printemps";
            Instructions update = edite.InstructionWrite();
            Assert.IsType<InstructionUpdate>(Assert.Single(update));
            Run(contexte, update);
            Assert.Equal("printemps", contexte.SQLReader($"SELECT libelle FROM theme WHERE no_theme = {theme}"));
            Assert.Equal("autre", contexte.SQLReader($"SELECT libelle FROM theme WHERE no_theme = {autre}"));
        }

        [Fact]
        public void ReadyMadeOrdersAddUpdateAndQuarantine()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            // Add.EntRecBar builds a reception with one bar code line of 3 pieces and links it to
            // order 42, as the two queries below check.
            NoReturns keys = Run(contexte, Add.EntRecBar("Reception", "%nil%", "%nil%", new DateTime(2026, 1, 2), 1.5m, OpRec.EnFournisseur, "ABC", 3, 2.5m, 9m, new System.Collections.Generic.List<string> { "42" }));
            string no = keys.ReturnNoReturn("entrecbar").Value;
            // The code passed as ABC is looked up in lower case, because that is the form in which
            // it is stored.
            Assert.Equal(3L, TestDatabase.Long(contexte, $"SELECT qte_d FROM reccode WHERE no_entrecbar = {no} AND code = 'abc'"));
            Assert.Equal(42L, TestDatabase.Long(contexte, $"SELECT no_entcde FROM lienrecbar WHERE no_entrecbar = {no}"));

            // The inner Run adds an alert with 3 days and returns its key. The outer Update.Alerte
            // targets that key and changes the label and the day count to 5.
            Run(contexte, Update.Alerte("stock bas", DateTime.Now, "", 5, 1, "y", Run(contexte, Add.Alerte("stock", DateTime.Now, "", 3, 1, "x")).ReturnNoReturn("alerte").Value));
            Assert.Equal(5L, TestDatabase.Long(contexte, "SELECT nb_jours FROM alerte WHERE libelle = 'stock bas'"));

            // Delete.EntRecBar with "0" sets quarantaine to 1. The same call with "1" clears it
            // back to 0.
            Run(contexte, Delete.EntRecBar(no, "0"));
            Assert.Equal(1L, TestDatabase.Long(contexte, $"SELECT quarantaine FROM entrecbar WHERE no_entrecbar = {no}"));
            Run(contexte, Delete.EntRecBar(no, "1"));
            Assert.Equal(0L, TestDatabase.Long(contexte, $"SELECT quarantaine FROM entrecbar WHERE no_entrecbar = {no}"));
        }

        [Fact]
        public void SignaturesChainAndBreakWhenDataChanges()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            // Each MagicField carries a key that is not yet known. Its magic number ties the
            // insert to the signing instruction that follows, so InsSignerVente signs the row that
            // this insert created.
            MagicNumber m1 = MagicNumber.CreateMagic(), m2 = MagicNumber.CreateMagic();
            Run(contexte,
                new InstructionInsert("ligvte", new MagicField("no_ligvte", "", m1), new Field("total_ttc", "10.50")),
                new InsSignerVente("ligvte", new MagicField("no_ligvte", "", m1)),
                new InstructionInsert("ligvte", new MagicField("no_ligvte", "", m2), new Field("total_ttc", "20")),
                new InsSignerVente("ligvte", new MagicField("no_ligvte", "", m2)));
            // Sorted by descending key, lignes[0] is the higher of the two keys.
            long[] lignes = contexte.SQLReaderInt64(new System.Collections.Generic.List<long>(), "SELECT no_ligvte FROM ligvte ORDER BY no_ligvte DESC LIMIT 2").ToArray();
            string derniere = (string)contexte.SQLReader($"SELECT signature FROM ligvte WHERE no_ligvte = {lignes[0]}");
            // Recomputing the chain for the latest line must give back exactly the signature
            // stored when that line was signed.
            Assert.Equal(derniere, Signature.GetChaineVente(contexte, lignes[0]));

            // Changing an amount on the earlier line makes its recomputed chain differ from the
            // signature it stored.
            contexte.SQLReader($"UPDATE ligvte SET total_ttc = 11 WHERE no_ligvte = {lignes[1]}", r => { });
            Assert.NotEqual((string)contexte.SQLReader($"SELECT signature FROM ligvte WHERE no_ligvte = {lignes[1]}"), Signature.GetChaineVente(contexte, lignes[1]));
            // Replacing the earlier line's stored signature also changes the chain computed for
            // the later line, so each signature depends on the one before it.
            contexte.SQLReader($"UPDATE ligvte SET signature = 'falsifiee' WHERE no_ligvte = {lignes[1]}", r => { });
            Assert.NotEqual(derniere, Signature.GetChaineVente(contexte, lignes[0]));

            // The daily grand total code is today's date as yyyyMMdd followed by the context's
            // NUR. GetChaineGrandTotalJournalier is given the same date and NUR below.
            string code = DateTime.Today.ToString("yyyyMMdd") + contexte.NUR;
            // Today's row may already exist from an earlier run, so a conflict leaves it in place.
            Insert(contexte, $"INSERT INTO grandtotal (code_grandtotal, total_ttc) VALUES ({code}, 30.5) ON CONFLICT DO NOTHING RETURNING 1");
            long facture = Insert(contexte, "INSERT INTO facture (total_ttc) VALUES (30.5) RETURNING no_facture");
            // Both signing instructions run in one operation. Each stored signature must then
            // equal the chain computed for its grand total or invoice.
            Run(contexte, new InsSignerVente("grandtotal", new MagicField("code_grandtotal", code)), new InsSignerVente("facture", new MagicField("no_facture", facture.ToString())));
            Assert.Equal(Signature.GetChaineGrandTotalJournalier(contexte, DateTime.Today, contexte.NUR), contexte.SQLReader($"SELECT signature FROM grandtotal WHERE code_grandtotal = {code}"));
            Assert.Equal(Signature.GetChaineFacture(contexte, facture), contexte.SQLReader($"SELECT signature FROM facture WHERE no_facture = {facture}"));
        }

        [Fact]
        public void GencodMagicInsertsLinksUpdatesAndGeneratesEan()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            long critmod = Insert(contexte, "INSERT INTO critmod (libelle) VALUES ('noir') RETURNING no_critmod");
            long taille = Insert(contexte, "INSERT INTO libtaille (libelle) VALUES ('M') RETURNING no_libtaille");
            // The code is a 3 followed by eleven digits of the current tick count, giving 12
            // characters that change from run to run.
            string ean = "3" + DateTime.Now.Ticks.ToString().Substring(7, 11);

            // An empty no_code asks for a new code row. The critmod and the size then decide the
            // critcode link and the dispotaille row checked below.
            Fields fields = new Fields { new Field("no_code", ""), new Field("code", ean), new Field("type", "1") };
            NoReturns keys = Run(contexte, new InstGencodMagic(fields, new MagicField("no_critmod", critmod.ToString()), taille));
            string no = keys.ReturnNoReturn("code").Value;
            Assert.Equal(critmod, TestDatabase.Long(contexte, $"SELECT no_critmod FROM critcode WHERE no_code = {no}"));
            Assert.Equal(taille, TestDatabase.Long(contexte, $"SELECT d.no_libtaille FROM critcode c JOIN dispotaille d USING (no_dispotaille) WHERE c.no_code = {no}"));

            // Passing the existing no_code updates the value of that code row instead of inserting
            // a new one.
            Run(contexte, new InstGencodMagic(new Fields { new Field("no_code", no), new Field("code", ean + "1"), new Field("type", "1") }, new MagicField("no_critmod", critmod.ToString()), taille));
            Assert.Equal(ean + "1", contexte.SQLReader($"SELECT code FROM code WHERE no_code = {no}"));
            // Asking for a new code with a value that already exists returns the key of the
            // existing code.
            Assert.Equal(no, Run(contexte, new InstGencodMagic(new Fields { new Field("no_code", ""), new Field("code", ean + "1"), new Field("type", "1") }, new MagicField("no_critmod", critmod.ToString()), taille)).ReturnNoReturn("code").Value);

            // An empty code value makes the instruction generate one: 13 characters starting with
            // 20, whose last character is the EAN-13 check digit of the first twelve.
            NoReturns generated = Run(contexte, new InstGencodMagic(new Fields { new Field("no_code", ""), new Field("code", ""), new Field("type", "1") }, new MagicField("no_critmod", critmod.ToString()), taille));
            string interne = (string)contexte.SQLReader($"SELECT code FROM code WHERE no_code = {generated.ReturnNoReturn("code").Value}");
            Assert.Equal(13, interne.Length);
            Assert.StartsWith("20", interne);
            Assert.Equal(TemplateObjet.API.Ean13.CheckDigit(interne.Substring(0, 12)), interne[12]);
        }

        [Fact]
        public void UniqueLinkIsInsertedOnce()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            long code = Insert(contexte, "INSERT INTO code (code) VALUES ('lien') RETURNING no_code");
            // The final argument true marks the link as unique. After two runs only one critcode
            // row must remain.
            for (int i = 0; i < 2; i++)
                Run(contexte, new InstInsertLienMagic("critcode", new[] { new Field("no_code", code.ToString()), new Field("no_critmod", "5") }, true));
            Assert.Equal(1L, TestDatabase.Long(contexte, $"SELECT count(*) FROM critcode WHERE no_code = {code}"));
        }

        [Fact]
        public void WebOrderReservesSoldQuantities()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            long critmod = Insert(contexte, "INSERT INTO critmod (libelle) VALUES ('gris') RETURNING no_critmod");
            long article = Insert(contexte, $"INSERT INTO article (no_critmod, no_libtaille) VALUES ({critmod}, 5) RETURNING no_article");
            // The web order starts in state 10, and its detail line orders 3 pieces of the
            // article.
            long commande = Insert(contexte, "INSERT INTO si_entcdecli (etat) VALUES (10) RETURNING no_si_entcdecli");
            long ligne = Insert(contexte, $"INSERT INTO si_ligcdecli (no_si_entcdecli, no_critmod) VALUES ({commande}, {critmod}) RETURNING no_si_ligcdecli");
            long detail = Insert(contexte, $"INSERT INTO si_detcdecli (no_si_ligcdecli, no_article, qte_cde) VALUES ({ligne}, {article}, 3) RETURNING no_si_detcdecli");
            long vente = Insert(contexte, "INSERT INTO ligvte (total_ttc) VALUES (1) RETURNING no_ligvte");
            Insert(contexte, $"INSERT INTO detvte (no_ligvte, no_article, no_critmod, qt_vte) VALUES ({vente}, {article}, {critmod}, 2) RETURNING no_detvte");

            // Linking the sale to the order records it in ligvtecdecli, adds its 2 sold pieces to
            // qte_exp and moves the order to state 30.
            Run(contexte, new InstMajCdeCliMagic(commande.ToString(), vente.ToString()));
            Assert.Equal(vente, TestDatabase.Long(contexte, $"SELECT no_ligvte FROM ligvtecdecli WHERE no_si_entcdecli = {commande}"));
            Assert.Equal(2L, TestDatabase.Long(contexte, $"SELECT qte_exp FROM si_detcdecli WHERE no_si_detcdecli = {detail}"));
            Assert.Equal(30L, TestDatabase.Long(contexte, $"SELECT etat FROM si_entcdecli WHERE no_si_entcdecli = {commande}"));

            long vente2 = Insert(contexte, "INSERT INTO ligvte (total_ttc) VALUES (1) RETURNING no_ligvte");
            // deux lignes du même article pour la dernière pièce commandée : une seule est réservée
            Insert(contexte, $"INSERT INTO detvte (no_ligvte, no_article, no_critmod, qt_vte) VALUES ({vente2}, {article}, {critmod}, 1), ({vente2}, {article}, {critmod}, 1) RETURNING no_detvte");
            // The first sale already shipped 2 of the 3 pieces ordered, so 1 is left. qte_exp
            // reaches 3, the two detail lines together reserve 1, and the state goes from 30 to
            // 40.
            Run(contexte, new InstMajCdeCliMagic(commande.ToString(), vente2.ToString()));
            Assert.Equal(3L, TestDatabase.Long(contexte, $"SELECT qte_exp FROM si_detcdecli WHERE no_si_detcdecli = {detail}"));
            Assert.Equal(1L, TestDatabase.Long(contexte, $"SELECT sum(qteres) FROM detvte WHERE no_ligvte = {vente2}"));
            Assert.Equal(40L, TestDatabase.Long(contexte, $"SELECT etat FROM si_entcdecli WHERE no_si_entcdecli = {commande}"));
        }

        [Fact]
        public void CloneIsDeepExceptNonCloneAndCompareUsesTheKey()
        {
            // Clone copies values and child lists deeply except Traitment, which the copy shares
            // with the original.
            SModele a = new SModele { Libelle = "a" };
            a.SetNoInterne("12");
            a.CritMods.Add(new SCritMod { Libelle = "rouge" });
            a.Traitment = new SQLDirectReader(TestDatabase.NewPool());
            SModele copie = (SModele)a.Clone();
            Assert.Same(a.Traitment, copie.Traitment);
            Assert.NotSame(a.CritMods[0], copie.CritMods[0]);
            Assert.Equal("rouge", copie.CritMods[0].Libelle);
            Assert.Equal("a", copie.Libelle);
            copie.Libelle = "b";
            Assert.Equal("a", a.Libelle);
            // CompareTo goes by the internal key: equal keys give 0 whatever the labels, key 12
            // sorts before 13, and a string gives -1 even when it holds the same key.
            Assert.Equal(0, a.CompareTo(copie));
            SModele b = new SModele();
            b.SetNoInterne("13");
            Assert.True(a.CompareTo(b) < 0);
            Assert.Equal(-1, a.CompareTo("12"));

            // un modèle lu, ses critères lus avec leur lecteur : copie égale et indépendante
            ContexteReplicateur contexte = TestDatabase.Contexte();
            long no = Insert(contexte, "INSERT INTO modele (libelle) VALUES ('lu') RETURNING no_modele");
            Insert(contexte, $"INSERT INTO critmod (no_modele, libelle) VALUES ({no}, 'rouge') RETURNING no_critmod");
            SModele lu = Read(contexte, source => SModele.CreateModele(no.ToString(), source));
            SModele copieLue = (SModele)lu.Clone();
            // A clone of a loaded model keeps its key, so it compares equal to the original.
            Assert.Equal(0, lu.CompareTo(copieLue));
            copieLue.CritMods[0].Libelle = "bleu";
            Assert.Equal("rouge", lu.CritMods[0].Libelle);

            // deux listes chaînées, dont chaque nœud renvoie à sa liste : la comparaison va jusqu'aux valeurs
            Assert.True(TemplateObjet.AutoObject.StaticCompareTo(new System.Collections.Generic.LinkedList<string>(new[] { "a" }), new System.Collections.Generic.LinkedList<string>(new[] { "b" })) < 0);
        }
    }
}
