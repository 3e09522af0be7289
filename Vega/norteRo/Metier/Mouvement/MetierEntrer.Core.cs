/*
 * Builds stock documents that are either orders or stock movements, with one header per store. The
 * instance holds the header values shared by every store. AddEntete registers stores first.
 * AddLigne then gives the matching headers one line per criterion and makes those lines current.
 * Details reach the current lines through AddDetail or, while reading scanner files, through
 * Variation. Sauvegarde inserts new headers or updates saved ones, then writes and clears the
 * pending lines, and Cloture sets the maj flag before a final save. The nested Mouvement type
 * converts between order and movement types and TypeConvertion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ralrifen_Systeme;
using RepCommon;
using RepCommon.CommConvert;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Un document de stock (commande : entcde/ligcde/detcde, sinon entmvt/ligmvt/detmvt), un par magasin :
    /// les entêtes partagent leurs valeurs (SetAll*), chaque entête reçoit ses lignes par critère et leurs détails par article.
    /// Sauvegarde écrit les entêtes puis, avec Lignes, les lignes en attente ; Cloture valide le document.
    /// </summary>
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Chooses which fields Sauvegarde writes: Cde adds date_liv on lines and no_entcdelien on
        /// headers, while Mvt adds t_flag_type and t_maj on details and no_entcde on headers.
        /// </summary>
        public enum TypeEntrer
        {
            Cde,
            Mvt
        }

        public enum CritereAchat
        {
            AnyCode
        }

        public enum TypeAchat
        {
            AnyAchat
        }

        /// <summary>
        /// L'entête d'un magasin
        /// </summary>
        public class Entete
        {
            /// <summary>
            /// Store of the header; AddLigne, IsInMagasin and Variation match on it.
            /// </summary>
            public long No_Magasin;
            /// <summary>
            /// Null until the first Sauvegarde inserts the header; after that, saves update this
            /// row instead of inserting.
            /// </summary>
            public long? No_Ent;
            /// <summary>
            /// Pending lines; Sauvegarde with Lignes writes them and then empties the list.
            /// </summary>
            internal readonly List<LigneEntree> Lignes = new List<LigneEntree>();
            /// <summary>
            /// Every criterion ever added to this header, never cleared, so IsInMagasin still
            /// answers after the lines have been written.
            /// </summary>
            internal readonly HashSet<long> CritMods = new HashSet<long>();
        }

        /// <summary>
        /// Une ligne (un critère) d'un entête
        /// </summary>
        public class LigneEntree
        {
            /// <summary>
            /// Back reference giving the store for the article lookup in AddDetail and the store
            /// match in Variation.
            /// </summary>
            internal Entete Entete;
            public long No_CritMod { get; internal set; }
            public DateTime? DatePrev { get; set; }
            public List<DetailEntree> Details { get; } = new List<DetailEntree>();

            /// <summary>
            /// Le détail de l'article du code dans le magasin de l'entête ; les prix non donnés sont ceux de l'article
            /// </summary>
            public DetailEntree AddDetail(ContexteMetier ContexteMetier, string Code, decimal? PCF, decimal? PA, decimal? PV, int Qte)
            {
                // Finds the size of the code within this line's criterion, taking the first match;
                // when no row comes back, size 0 is passed on.
                long? no_libtaille = (long?)ContexteMetier.SQLReader(string.Format("SELECT cc.no_libtaille FROM code JOIN critcode AS cc USING(no_code) WHERE code = '{0}' AND cc.no_critmod = {1} LIMIT 1", StringSQL.AddSlash(Code), No_CritMod));
                return AddDetail(ContexteMetier, no_libtaille ?? 0, PCF, PA, PV, Qte);
            }

            /// <summary>
            /// Le détail de l'article de la taille, créé au besoin avec les articles du critère
            /// </summary>
            internal DetailEntree AddDetail(ContexteMetier ContexteMetier, long No_LibTaille, decimal? PCF, decimal? PA, decimal? PV, int Qte)
            {
                // No_Article stays null unless the read below returns a row.
                DetailEntree detail = new DetailEntree { Qte = Qte };
                // Takes the lowest article number for this criterion, size and header store.
                string sql = string.Format("SELECT no_article, pa_hc, pa, pva FROM article WHERE no_critmod = {0} AND no_libtaille = {1} AND no_magasin = {2} ORDER BY no_article LIMIT 1", No_CritMod, No_LibTaille, Entete.No_Magasin);
                Action<SQLReaderResult> lecture = data =>
                {
                    detail.No_Article = data.DataReader.GetInt64(0);
                    // An explicit price wins and a missing one falls back to the article: with PCF
                    // 10 and PA null, PCF is 10 and PA is the article's pa.
                    detail.PCF = PCF ?? data.DataReader.GetDecimal(1);
                    detail.PA = PA ?? data.DataReader.GetDecimal(2);
                    detail.PV = PV ?? data.DataReader.GetDecimal(3);
                };
                ContexteMetier.SQLReader(sql, lecture);
                // When no article exists, the database function is called for the criterion and
                // the same query is read once more; if it still finds none, the detail keeps a
                // null No_Article and Sauvegarde skips it with a warning.
                if (detail.No_Article == null)
                {
                    ContexteMetier.SQLReader(string.Format("SELECT creation_article_ralrifen({0})", No_CritMod));
                    ContexteMetier.SQLReader(sql, lecture);
                }
                Details.Add(detail);
                return detail;
            }
        }

        /// <summary>
        /// La quantité et les prix d'un article
        /// </summary>
        public class DetailEntree
        {
            /// <summary>
            /// Null when no article was found; Sauvegarde skips such details.
            /// </summary>
            public long? No_Article;
            public int Qte { get; set; }
            public decimal PCF { get; set; }
            public decimal PA { get; set; }
            public decimal PV { get; set; }
        }

        /// <summary>
        /// Un mouvement d'une licence, à recréer dans la base d'une autre
        /// </summary>
        public partial class Mouvement
        {
            /// <summary>
            /// Static with one slot, so at most one holder at a time across every use of Mouvement.
            /// </summary>
            public static readonly System.Threading.SemaphoreSlim Semaphore = new System.Threading.SemaphoreSlim(1, 1);

            /// <summary>0 commande, 1 mouvement de stock, 2 mouvement de magasin</summary>
            public int Type;
            public long Keytlr;
            public int CodeMagasin;
            public DateTime? DateMouvement;
            public TypeConvertion TypeEntete;
            public bool Annulation;
            public string TagLien;
            public string TagFournisseur;
            public string TagCollection;
            public string TagMvt;
            public string TagMeta;
            public string TagAnnulation;
            public string Libelle;
            public List<Detail> Details = new List<Detail>();

            public class Detail
            {
                public string Code;
                public int? Qte;
                public decimal? PCF;
                public decimal? PA;
                public decimal? PV;
                public DateTime? Date_Pre;
            }

            /// <summary>
            /// Reassort and Partiel keep their own conversion; any other order type becomes
            /// CdeSaison.
            /// </summary>
            public static TypeConvertion GetTypeConvertion(TypeCde Type)
            {
                switch (Type)
                {
                    case TypeCde.Reassort:
                        return TypeConvertion.CdeReassort;
                    case TypeCde.Partiel:
                        return TypeConvertion.CdePartiel;
                    default:
                        return TypeConvertion.CdeSaison;
                }
            }

            /// <summary>
            /// Reception, return, exit and purchase price change each have their own conversion;
            /// any other movement type becomes Ajustement.
            /// </summary>
            public static TypeConvertion GetTypeConvertion(TypeMvt Type)
            {
                switch (Type)
                {
                    case TypeMvt.EnRecCde:
                        return TypeConvertion.CdeReception;
                    case TypeMvt.EnRetour:
                        return TypeConvertion.Retournisseur;
                    case TypeMvt.EnSortie:
                        return TypeConvertion.AI;
                    case TypeMvt.EnPrixAchat:
                        return TypeConvertion.ChangePrix;
                    default:
                        return TypeConvertion.Ajustement;
                }
            }

            /// <summary>
            /// Reverse of the order mapping; a conversion that is not an order type gives Saison.
            /// </summary>
            public static TypeCde GetTypeCommande(TypeConvertion Type)
            {
                switch (Type)
                {
                    case TypeConvertion.CdeReassort:
                        return TypeCde.Reassort;
                    case TypeConvertion.CdePartiel:
                        return TypeCde.Partiel;
                    default:
                        return TypeCde.Saison;
                }
            }

            /// <summary>
            /// Reception and CdeReception both give EnRecCde, so EnRecCde converts back to
            /// CdeReception; Ajustement and anything unlisted give EnMvt.
            /// </summary>
            public static TypeMvt GetTypeMouvement(TypeConvertion Type)
            {
                switch (Type)
                {
                    case TypeConvertion.Reception:
                    case TypeConvertion.CdeReception:
                        return TypeMvt.EnRecCde;
                    case TypeConvertion.Retournisseur:
                        return TypeMvt.EnRetour;
                    case TypeConvertion.AI:
                        return TypeMvt.EnSortie;
                    case TypeConvertion.ChangePrix:
                        return TypeMvt.EnPrixAchat;
                    default:
                        return TypeMvt.EnMvt;
                }
            }
        }

        private TypeEntrer _TypeEntrer;
        private ContexteMetier _Contexte;
        private readonly List<Entete> _Entetes = new List<Entete>();
        /// <summary>
        /// Replaced by every AddLigne; only these lines receive details from RazArticle and
        /// Variation.
        /// </summary>
        private List<LigneEntree> _Courantes = new List<LigneEntree>();
        private DateTime _DateEnt = DateTime.Today;
        /// <summary>
        /// Holds either a TypeMvt or a TypeCde value, whichever setter ran last.
        /// </summary>
        private int _FlagType;
        private int _FlagMaj = (int)OpMaj.CodeInter;
        private long? _NoFournisseur, _NoCollection, _NoDoubleMonnaie, _NoEntcdeLien;
        /// <summary>
        /// Written as no_entcde on movement headers only.
        /// </summary>
        internal long? _NoEntCde;
        private string _Libelle = "", _Tag, _TagMeta = "";
        /// <summary>
        /// Multiplier from purchase cost to purchase price in Variation; 1 leaves the price
        /// unchanged.
        /// </summary>
        private decimal _CoefPa = 1;
        private bool _InOut;
        private VariationArt _VariationArt;
        private MetierRecCde _RecCde;

        /// <summary>
        /// Une réception ; avec RecCde, ses variations sont les quantités reçues de la réception sur commandes, à son coefficient
        /// </summary>
        public static MetierEntrer CreateReception(ContexteMetier ContexteMetier, MetierRecCde RecCde = null)
        {
            // The coefficient is copied from RecCde when the object is created; a later
            // SetAllCoefPa replaces it.
            return new MetierEntrer { _TypeEntrer = TypeEntrer.Mvt, _Contexte = ContexteMetier, _RecCde = RecCde, _CoefPa = RecCde?._CoefPa ?? 1 };
        }

        public static MetierEntrer CreateCommand(ContexteMetier ContexteMetier)
        {
            return new MetierEntrer { _TypeEntrer = TypeEntrer.Cde, _Contexte = ContexteMetier };
        }

        /// <summary>
        /// Annule le document ent&lt;Entity&gt;
        /// </summary>
        public static void Annulation(ContexteMetier ContexteMetier, string Entity, long? No_Ent, string Libelle, DateTime? Date, string TagMeta)
        {
            // Only sets annulation to true on the ent row; No_Ent must have a value, because
            // .Value throws otherwise.
            ContexteMetier.SendToReplicateur(new InsUpdateMagic("ent" + Entity, new IField[] { new Field("annulation", true) }, No_Ent.Value), RepCommon.Constantes.RepPriorities.Standard, RepCommon.Constantes.JobTypes.Traitement);
        }

        #region Valeurs des entêtes
        /// <summary>
        /// These values are shared by every header and read at each Sauvegarde, so a change after a
        /// save reaches the next update of all headers.
        /// </summary>
        public void SetAllDateEnt(DateTime Date) { _DateEnt = Date; }
        public DateTime GetAllDateEnt() { return _DateEnt; }
        /// <summary>
        /// Null is stored as an empty string, as in SetAllLibelle.
        /// </summary>
        public void SetAllTagMeta(string TagMeta) { _TagMeta = TagMeta ?? ""; }
        public void SetAllTag(string Tag) { _Tag = Tag; }
        public void SetAllFlagType(TypeMvt Type) { _FlagType = (int)Type; }
        public void SetAllFlagType(TypeCde Type) { _FlagType = (int)Type; }
        /// <summary>
        /// Casts back whatever the last SetAllFlagType stored, even when it was a TypeCde.
        /// </summary>
        public TypeMvt GetAllMvtFlagType() { return (TypeMvt)_FlagType; }
        public void SetAllNoFournisseur(long? No_Fournisseur) { _NoFournisseur = No_Fournisseur; }
        public void SetAllNoCollection(long No_Collection) { _NoCollection = No_Collection; }
        public long? GetAllNoCollection() { return _NoCollection; }
        public void SetAllLibelle(string Libelle) { _Libelle = Libelle ?? ""; }
        public string GetAllLibelle() { return _Libelle; }
        public void SetAllCoefPa(decimal CoefPa) { _CoefPa = CoefPa; }
        public decimal GetAllCoefPa() { return _CoefPa; }
        public void SetAllNoDoubleMonnaie(long? No_DoubleMonnaie) { _NoDoubleMonnaie = No_DoubleMonnaie; }
        public void SetAllFlagMaj(OpMaj Maj) { _FlagMaj = (int)Maj; }
        public void SetAllVariationArt(VariationArt Variation) { _VariationArt = Variation; }

        /// <summary>
        /// Vrai : le critère en cours est hors du document, ses variations sont ignorées jusqu'au critère suivant
        /// </summary>
        public void SetAllInOut(bool InOut) { _InOut = InOut; }

        /// <summary>
        /// La commande liée : celle qui porte l'étiquette
        /// </summary>
        public void SetNoEntcdeLienMeta(ContexteMetier ContexteMetier, string TagLien)
        {
            // Resolved at once from the tag; only order documents write it, as no_entcdelien.
            _NoEntcdeLien = MetaCentral.GetNoInterneKeytlr(ContexteMetier, TagLien, "entcde");
        }
        #endregion

        /// <summary>
        /// The header gets its number only at Sauvegarde; adding the same store twice gives two
        /// headers, and each receives its own lines.
        /// </summary>
        public void AddEntete(long No_Magasin)
        {
            _Entetes.Add(new Entete { No_Magasin = No_Magasin });
        }

        /// <summary>
        /// Une ligne du critère dans l'entête du magasin (dans chaque entête sans magasin) ; elles deviennent les lignes en cours
        /// </summary>
        public IList<LigneEntree> AddLigne(ContexteMetier ContexteMetier, long? No_Magasin, long? No_CritMod, DateTime? DatePrev)
        {
            // Earlier current lines stay in their headers but receive no more details.
            _Courantes = new List<LigneEntree>();
            // A null store targets every header; a store with no header gives an empty list.
            foreach (Entete entete in _Entetes.Where(e => No_Magasin == null || e.No_Magasin == No_Magasin))
            {
                // No_CritMod must have a value, because .Value throws otherwise.
                LigneEntree ligne = new LigneEntree { Entete = entete, No_CritMod = No_CritMod.Value, DatePrev = DatePrev };
                entete.Lignes.Add(ligne);
                entete.CritMods.Add(No_CritMod.Value);
                _Courantes.Add(ligne);
            }
            return _Courantes;
        }

        public void AddCritique(long No_CritMod, decimal PrixHT)
        {
            // Clears the out-of-document mark so Variation accepts elements again, then adds the
            // criterion to every header.
            _InOut = false;
            AddLigne(_Contexte, null, No_CritMod, null);
        }

        /// <summary>
        /// Empties only the current lines' details; the lines stay and are still written by
        /// Sauvegarde.
        /// </summary>
        public void RazArticle()
        {
            foreach (LigneEntree ligne in _Courantes)
                ligne.Details.Clear();
        }

        public bool IsInMagasin(long No_Magasin, long No_CritMod)
        {
            // Reads CritMods, so criteria already written still count.
            return _Entetes.Any(e => e.No_Magasin == No_Magasin && e.CritMods.Contains(No_CritMod));
        }

        /// <summary>
        /// Écrit les entêtes (création ou mise à jour) puis, avec Lignes, les lignes en attente et leurs détails
        /// </summary>
        public void Sauvegarde(ContexteMetier ContexteMetier, bool Lignes)
        {
            foreach (Entete entete in _Entetes)
            {
                // Every header gets the same values except no_magasin; the last field depends on
                // the document type.
                Fields fields = new Fields { new Field("no_magasin", entete.No_Magasin), new Field("date_ent", _DateEnt), new Field("flag_type", _FlagType),
                    new Field("no_fournisseur", _NoFournisseur), new Field("no_collection", _NoCollection), new Field("libelle", _Libelle), new Field("coef_pa", _CoefPa),
                    new Field("no_double_monnaie", _NoDoubleMonnaie), new Field("maj", _FlagMaj), new Field("tag", _Tag), new Field("tagmeta", _TagMeta),
                    _TypeEntrer == TypeEntrer.Cde ? new Field("no_entcdelien", _NoEntcdeLien) : new Field("no_entcde", _NoEntCde) };
                Instructions ins = new Instructions();
                // A new header is sent alone and at once, because its returned number is needed
                // for the line inserts below; a saved header is updated inside the batch.
                if (entete.No_Ent == null)
                    entete.No_Ent = long.Parse(ContexteMetier.SendToReplicateur(new Instructions { new InstructionInsert(EntTable, fields) }).ReturnNoReturn(EntTable).Value);
                else
                    ins.Add(new InsUpdateMagic(EntTable, fields.ToArray(), entete.No_Ent.Value));
                if (Lignes)
                {
                    // Lines without details write nothing.
                    foreach (LigneEntree ligne in entete.Lignes.Where(l => l.Details.Count > 0))
                    {
                        // The line points at its header through the column named after the header
                        // table.
                        InstructionInsert lig = new InstructionInsert(LigTable, new Field("no_" + EntTable, entete.No_Ent), new Field("no_critmod", ligne.No_CritMod));
                        if (_TypeEntrer == TypeEntrer.Cde)
                            lig.Fields.Add(new Field("date_liv", ligne.DatePrev));
                        foreach (DetailEntree detail in ligne.Details)
                        {
                            // A detail without an article would have no no_article, so it is
                            // logged and left out while the rest of the line is still written.
                            if (detail.No_Article == null)
                            {
                                ContexteMetier.Logs.Warning("Aucun article du critère {0} dans le magasin {1} : détail ignoré", ligne.No_CritMod, entete.No_Magasin);
                                continue;
                            }
                            Fields det = new Fields { new Field("no_article", detail.No_Article), new Field(QteTable, detail.Qte), new Field("pa_hc", detail.PCF), new Field("pa", detail.PA), new Field("pv", detail.PV) };
                            // Movement details also carry the document's type and maj flags.
                            if (_TypeEntrer == TypeEntrer.Mvt)
                            {
                                det.Add(new Field("t_flag_type", _FlagType));
                                det.Add(new Field("t_maj", _FlagMaj));
                            }
                            // Details are nested under their line's insert rather than added to
                            // the batch.
                            lig.Instructions.Add(new InstructionInsert(DetTable, det));
                        }
                        ins.Add(lig);
                    }
                    // Cleared after writing, so a later save with Lignes sends only lines added
                    // since; lines that had no details are dropped as well.
                    entete.Lignes.Clear();
                }
                // For movements, every detmvt row already under this header is stamped with the
                // current flags, so Cloture's new maj also reaches details saved earlier.
                if (_TypeEntrer == TypeEntrer.Mvt)
                    ins.Add(new InstructionUpdateWithCondition("detmvt", new[] { new Field("t_flag_type", _FlagType), new Field("t_maj", _FlagMaj) },
                        "no_ligmvt IN (SELECT no_ligmvt FROM ligmvt WHERE no_entmvt = {0})", new[] { new Field("no_entmvt", entete.No_Ent) }));
                // One batch per header, sent after that header's insert, when it needed one.
                ContexteMetier.SendToReplicateur(ins);
            }
        }

        /// <summary>
        /// Valide le document (maj = 2)
        /// </summary>
        public void Cloture(ContexteMetier ContexteMetier)
        {
            // The flag must be set before saving so the header, the new details and the existing
            // movement details all carry it.
            SetAllFlagMaj(OpMaj.TabInter);
            Sauvegarde(ContexteMetier, true);
        }

        #region Montée des fichiers de douchette
        /// <summary>
        /// Ajoute l'élément lu au critère en cours, dans l'entête du magasin de son article : la quantité du fichier
        /// (en sortie pour les retours et sorties), le prix d'achat du fichier sinon celui de l'article, au coefficient
        /// du document, et le prix de vente du fichier sinon celui de l'article. Un document de réception sans
        /// fournisseur prend celui de la marque. Pour une réception sur commandes, l'élément est une quantité reçue.
        /// </summary>
        private static void Variation(MetierEntrer Metier, Elt Elt, SQLReaderResult Data, Dictionary<long, MetierEntrer> DicFournisseur, string Type, bool CoderCode)
        {
            // Nothing is added while the current criterion is marked out of the document or when
            // CoderCode is set.
            if (Metier._InOut || CoderCode)
                return;
            IDataReader reader = Data.DataReader;
            // The brand's supplier is taken only when no entry is keyed 0 and the document has no
            // supplier; the document is then registered under that supplier number.
            if (!DicFournisseur.ContainsKey(0) && Metier._NoFournisseur == null)
            {
                long? fournisseur = reader.GetValueOrDefault<long?>("lfm_no_fournisseur");
                if (fournisseur != null)
                {
                    Metier.SetAllNoFournisseur(fournisseur);
                    DicFournisseur[fournisseur.Value] = Metier;
                }
            }
            // The decimal file quantity is truncated toward zero, so 2.7 gives 2.
            int qte = (int)(reader.GetValueOrDefault<decimal?>("t_qte_d") ?? 0);
            // Flag types 128 to 255 are outgoing, so a quantity of 3 becomes -3.
            if (Metier._FlagType > 127 && Metier._FlagType < 256)
                qte = -qte;
            // A missing or zero file price falls back to the element's PA.
            decimal pcf = reader.GetValueOrDefault<decimal?>("t_pa") ?? 0;
            if (pcf == 0)
                pcf = Elt.PA;
            // The article's store picks the header, so one criterion can feed several stores.
            long no_magasin = Metier._Contexte.SqlQueryInt64("SELECT no_magasin FROM article WHERE no_article = " + Elt.No_Article);
            // Falls back to the first current line when the store has none; with no current lines
            // at all, the element is dropped unless RecCde is set.
            LigneEntree ligne = Metier._Courantes.FirstOrDefault(l => l.Entete.No_Magasin == no_magasin) ?? Metier._Courantes.FirstOrDefault();
            // Purchase price is cost times coefficient, rounded to the user's decimals: 10.00 at
            // 1.25 with 2 decimals gives 12.50. The sale price is the element's PV unless that is
            // zero, then PrixVA.
            if (Metier._RecCde != null)
                Metier._RecCde.Add(Elt.No_CritMod, Elt.No_LibTaille, qte, no_magasin, pcf, Math.Round(pcf * Metier._CoefPa, Metier._Contexte.UserParams.LocalComportement.TailleDecimal), Elt.PV != 0 ? Elt.PV : Elt.PrixVA);
            else if (ligne != null)
                ligne.Details.Add(new DetailEntree
                {
                    No_Article = Elt.No_Article,
                    Qte = qte,
                    PCF = pcf,
                    PA = Math.Round(pcf * Metier._CoefPa, Metier._Contexte.UserParams.LocalComportement.TailleDecimal),
                    PV = Elt.PV != 0 ? Elt.PV : Elt.PrixVA
                });
        }

        /// <summary>
        /// Tout code, tout achat, toute référence : rien n'est redirigé, le critère reste dans son document
        /// </summary>
        private static void RedirAdd(int No_CritMod, CritereAchat Critere, int NoCritere, TypeAchat Achat, int NoAchat, BinCode Reference, Dictionary<long, MetierEntrer> DicFournisseur)
        {
        }

        /// <summary>
        /// Vrai pour une ligne du fichier déjà vue (elle a plusieurs articles) : elle ne compte qu'une fois
        /// </summary>
        private static bool rollcode(ContexteMetier ContexteMetier, HashSet<long> DicCode, HashSet<long> HCode, long No_Ligne)
        {
            // HashSet.Add returns false when the number is already present, so only repeats return
            // true.
            return !HCode.Add(No_Ligne);
        }

        /// <summary>
        /// Coefficient de vente : le prix de vente TTC rapporté au HT
        /// </summary>
        private static decimal coefvente(decimal pva, decimal prixva, decimal prix_ht)
        {
            // A zero HT price gives 0 instead of dividing; with pva 0, prixva 24 and prix_ht 20
            // the result is 1.2000.
            return prix_ht == 0 ? 0 : Math.Round((pva != 0 ? pva : prixva) / prix_ht, 4);
        }

        private static void warning(string Code, string Code_Mag)
        {
            // Written to the thread log, with the code trimmed of spaces.
            ULog.ThreadLog.Warning("Le code «{0}» n'a pas d'article dans le magasin {1}", Code.Trim(), Code_Mag);
        }

        /// <summary>
        /// Same message, written to the context's log.
        /// </summary>
        private static void warning(ContexteMetier ContexteMetier, string Code, string Code_Mag)
        {
            using (ContexteMetier)
                ContexteMetier.Logs.Warning("Le code «{0}» n'a pas d'article dans le magasin {1}", Code.Trim(), Code_Mag);
        }
        #endregion
    }
}
