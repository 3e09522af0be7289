/*
 * Builds replication instruction objects that delete or insert rows: each static method returns a
 * Replication instruction naming a table and, for inserts, its field values. The Delete methods
 * take a row number and a quarantine flag string. All of them except Filtre wrap the deletion in
 * an InstructionQuarantaine whose direction comes from that flag. The Add methods fill an
 * InstructionInsert with named fields, lowercasing many text values and formatting dates and
 * decimals through StringSQL. The header inserts for inventory, receipt, movement and price
 * documents can also nest a first child line insert in the header's Instructions list. The
 * standalone line methods instead take the parent number explicitly.
 */
using RepCommon;
using System;
using Replication = RepGestionBase.Replication;

namespace GestionBase
{
    /// <summary>
    /// Factory of delete instructions keyed by a row number, one method per table; every method
    /// builds a new object and none keeps state.
    /// </summary>
    public class Delete
    {
        /// <summary>
        /// Gives the "0" flag the Envoi quarantine direction and any other flag the Recieve
        /// direction, then returns the quarantine instruction for table "entinvbar" and the given
        /// number.
        /// </summary>
        public static Replication.InstructionDelete EntInvBar(string numero, string Quarantaine)
        {
            // Envoi is the default, so only the exact string "0" keeps it.
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            // Ordinal string inequality: "1", "", " 0" and null all differ from "0", so each of
            // them selects Recieve.
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            // The declared return type is InstructionDelete, so callers receive the quarantine
            // instruction through that base type.
            return new Replication.InstructionQuarantaine("entinvbar", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same flag-to-direction rule as EntInvBar, applied to table "invcode".
        /// </summary>
        public static Replication.InstructionDelete InvCode(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("invcode", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same flag-to-direction rule, applied to table "enttrabar".
        /// </summary>
        public static Replication.InstructionDelete EntTraBar(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("enttrabar", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "tracode".
        /// </summary>
        public static Replication.InstructionDelete TraCode(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("tracode", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "entrecbar"; Add.EntRecBar builds the matching insert.
        /// </summary>
        public static Replication.InstructionDelete EntRecBar(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("entrecbar", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "reccode".
        /// </summary>
        public static Replication.InstructionDelete RecCode(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("reccode", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "entmvtbar".
        /// </summary>
        public static Replication.InstructionDelete EntMvtBar(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("entmvtbar", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "mvtcode".
        /// </summary>
        public static Replication.InstructionDelete MvtCode(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("mvtcode", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "entprixbar".
        /// </summary>
        public static Replication.InstructionDelete EntPrixBar(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("entprixbar", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "prixcode".
        /// </summary>
        public static Replication.InstructionDelete PrixCode(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("prixcode", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "si_entcdecli"; Add has no matching insert.
        /// </summary>
        public static Replication.InstructionDelete Si_EntCdeCli(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("si_entcdecli", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "alerte".
        /// </summary>
        public static Replication.InstructionDelete Alerte(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("alerte", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "entremisebanque".
        /// </summary>
        public static Replication.InstructionDelete EntRemiseBanque(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("entremisebanque", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// The method name differs from the table: this deletes from "si_userrating", the table
        /// that Add.CommentUser inserts into.
        /// </summary>
        public static Replication.InstructionDelete CommentUser(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("si_userrating", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "invent".
        /// </summary>
        public static Replication.InstructionDelete Invent(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("invent", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "listediffusion".
        /// </summary>
        public static Replication.InstructionDelete ListeDiffusion(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("listediffusion", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Targets table "si_site", the table that Add.SiteInternet fills.
        /// </summary>
        public static Replication.InstructionDelete SiteInternet(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("si_site", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Targets table "si_template", the table that Add.Template fills.
        /// </summary>
        public static Replication.InstructionDelete Template(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("si_template", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// The table name is passed with a capital C as "Critmod", unlike the lowercase names used
        /// elsewhere.
        /// </summary>
        public static Replication.InstructionDelete Critmod(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("Critmod", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Unlike every other Delete method, the Quarantaine argument is ignored and a plain
        /// InstructionDelete on "mr_filtre" is returned, with no quarantine direction.
        /// </summary>
        public static Replication.InstructionDelete Filtre(string numero, string Quarantaine)
        {
            return new Replication.InstructionDelete("mr_filtre", numero);
        }

        /// <summary>
        /// The table name keeps its mixed case "ClaviersTactile", matching Add.ClaviersTactile.
        /// </summary>
        public static Replication.InstructionDelete ClaviersTactile(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;

            return new Replication.InstructionQuarantaine("ClaviersTactile", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Targets the same "mr_filtre" table as Filtre, but applies the usual flag-to-direction
        /// rule and returns a quarantine instruction.
        /// </summary>
        public static Replication.InstructionDelete Mr_Filtre(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;
            return new Replication.InstructionQuarantaine("mr_filtre", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "lotplan".
        /// </summary>
        public static Replication.InstructionDelete LotPlan(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;
            return new Replication.InstructionQuarantaine("lotplan", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "entplan".
        /// </summary>
        public static Replication.InstructionDelete EntPlan(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;
            return new Replication.InstructionQuarantaine("entplan", numero, oTypeQuarantaine);
        }

        /// <summary>
        /// Same rule, applied to table "lot".
        /// </summary>
        public static Replication.InstructionDelete Lot(string numero, string Quarantaine)
        {
            TypeQuarantaine oTypeQuarantaine = TypeQuarantaine.Envoi;
            if (Quarantaine != "0")
                oTypeQuarantaine = TypeQuarantaine.Recieve;
            return new Replication.InstructionQuarantaine("lot", numero, oTypeQuarantaine);
        }
    }

    /// <summary>
    /// Factory of insert instructions: each method maps its arguments onto named table fields, and
    /// the header methods can append a first line insert as a nested instruction.
    /// </summary>
    public class Add
    {
        /// <summary>
        /// Records a licence token for a replicator in "rep_token".
        /// </summary>
        public static Replication.InstructionInsert Token(string no_replicateur, IOLicence.OriginalToken Token)
        {
            // The type field stores the numeric enum value as text, e.g. a Kind with value 3
            // becomes "3". xml_def holds whatever Token.ToString() produces.
            return new Replication.InstructionInsert("rep_token",

                                                     new Replication.Field("no_rep_replicateur", no_replicateur),
                                                     new Replication.Field("uid", Token.Uid),
                                                     new Replication.Field("type", Convert.ToString((int)Token.Kind)),
                                                     new Replication.Field("xml_def", Token.ToString()));
        }

        /// <summary>
        /// Inserts into "rep_wanted_token" for moving a token kind between replicators.
        /// </summary>
        public static Replication.InstructionInsert TokenTransfert(string NoReplicateurFrom, string NoReplicateurTo, IOLicence.TokenKind TokenKind)
        {
            // The parameter order is reversed in the fields: NoReplicateurTo fills
            // no_rep_replicateur and NoReplicateurFrom fills no_rep_replicateur_from. The date is
            // DateTime.Now at build time, not when the instruction is applied.
            return new Replication.InstructionInsert("rep_wanted_token",

                                                     new Replication.Field("no_rep_replicateur", NoReplicateurTo),
                                                     new Replication.Field("no_rep_replicateur_from", NoReplicateurFrom),
                                                     new Replication.Field("date", StringSQL.FormatSQLDateTime(DateTime.Now)),
                                                     new Replication.Field("type", Convert.ToString((int)TokenKind)));
        }

        /// <summary>
        /// Builds an "alerte" row; the date goes through FormatSQLDateTime, while nbjours and
        /// type_alerte are passed as int fields rather than strings.
        /// </summary>
        public static Replication.InstructionInsert Alerte(string libelle, DateTime date, string filtre, int nbjours, int type_alerte, string valeur)
        {
            return new Replication.InstructionInsert("alerte",
                                                     new Replication.Field("libelle", libelle),
                                                     new Replication.Field("date", StringSQL.FormatSQLDateTime(date)),
                                                     new Replication.Field("filtre", filtre),
                                                     new Replication.Field("nb_jours", nbjours),
                                                     new Replication.Field("type_alerte", type_alerte),
                                                     new Replication.Field("valeur", valeur));
        }

        /// <summary>
        /// Builds a user rating row in "si_userrating", the table that Delete.CommentUser removes
        /// from.
        /// </summary>
        public static Replication.InstructionInsert CommentUser(string no_si_site, string no_modele, string no_membre, DateTime date, int note, string libelle, string avis, bool published)
        {
            // The DateTime is passed raw for date_rating, unlike the StringSQL formatting used
            // elsewhere. note becomes text ("5" for 5), and published becomes 1 for true or 0 for
            // false.
            return new Replication.InstructionInsert("si_userrating",
                                                     new Replication.Field("no_si_site", no_si_site),
                                                     new Replication.Field("no_modele", no_modele),
                                                     new Replication.Field("no_membre", no_membre),
                                                     new Replication.Field("date_rating", date),
                                                     new Replication.Field("rate", Convert.ToString(note)),
                                                     new Replication.Field("libelle", libelle),
                                                     new Replication.Field("avis", avis),
                                                     new Replication.Field("published", Convert.ToInt32(published)));
        }

        /// <summary>
        /// Both libelle and Destinataires must be non-null because each is lowercased. The result
        /// therefore depends on culture-sensitive ToLower.
        /// </summary>
        public static Replication.InstructionInsert ListeDiffusion(string libelle, string Destinataires, bool Shared)
        {
            // no_profil is read from Parametre.CurrentUser at call time, so a current user must be
            // set before this method is called. shared is passed as a bool, unlike CommentUser,
            // which converts its bool to int.
            return new Replication.InstructionInsert("listediffusion",
                                                     new Replication.Field("libelle", libelle.ToLower()),
                                                     new Replication.Field("shared", Shared),
                                                     new Replication.Field("no_profil", Parametre.CurrentUser.Params.No_Profil),
                                                     new Replication.Field("destinataires", Destinataires.ToLower()));
        }

        /// <summary>
        /// Builds the "si_site" row. Most arguments map straight to fields of similar names, except
        /// stock_dif, which goes to "stock_differe", and NbDaysForNewProducts, which goes to
        /// "newproducts_days".
        /// </summary>
        public static Replication.InstructionInsert SiteInternet(string no_vendeur, int flags, string no_profil, int caisse, string no_magasin, string no_typecarte, string no_si_template, string lang_iso, string libelle, string contact_mail, string title, string description, string keywords, string main_domain_name, int stock_dif, int closed, int stock_method, string no_sequencephoto, string mails_template, int NbDaysForNewProducts, string paymentArgs, string paramsArgs, string idKey)
        {
            // A null idKey is stored as an empty auth_id. The other string arguments, including
            // null ones, are passed through unchanged.
            if (idKey == null)
            {
                idKey = "";
            }

            // The field order here does not follow the parameter order; for example contact_mail
            // and auth_id come near the end, so match fields by name, not by position.
            return new Replication.InstructionInsert("si_site",
                                                     new Replication.Field("no_vendeur", no_vendeur),
                                                     new Replication.Field("flags", flags),
                                                     new Replication.Field("no_profil", no_profil),
                                                     new Replication.Field("caisse", caisse),
                                                     new Replication.Field("no_magasin", no_magasin),
                                                     new Replication.Field("no_typecarte", no_typecarte),
                                                     new Replication.Field("no_si_template", no_si_template),
                                                     new Replication.Field("lang_iso", lang_iso),
                                                     new Replication.Field("libelle", libelle),
                                                     new Replication.Field("title", title),
                                                     new Replication.Field("description", description),
                                                     new Replication.Field("keywords", keywords),
                                                     new Replication.Field("main_domain_name", main_domain_name),
                                                     new Replication.Field("stock_differe", stock_dif),
                                                     new Replication.Field("closed", closed),
                                                     new Replication.Field("stock_method", stock_method),
                                                     new Replication.Field("no_sequencephoto", no_sequencephoto),
                                                     new Replication.Field("newproducts_days", NbDaysForNewProducts),
                                                     new Replication.Field("mails_template", mails_template),
                                                     new Replication.Field("auth_id", idKey),
                                                     new Replication.Field("contact_mail", contact_mail),
                                                     new Replication.Field("payment_config", paymentArgs),
                                                     new Replication.Field("params", paramsArgs));
        }

        /// <summary>
        /// Lowercases domain and path but keeps libelle as given; domain and path must be non-null.
        /// </summary>
        public static Replication.InstructionInsert Template(string libelle, string domain, string path)
        {
            return new Replication.InstructionInsert("si_template",
                                                     new Replication.Field("libelle", libelle),
                                                     new Replication.Field("domain_name", domain.ToLower()),
                                                     new Replication.Field("path", path.ToLower()));
        }

        /// <summary>
        /// The table is named in uppercase as "MR_FILTRE". The XML filter text goes through
        /// RefXMLField rather than a plain Field, and only nom is lowercased.
        /// </summary>
        public static Replication.InstructionInsert Filtre(string no_profil, string nom, string XMLFilters, string CT)
        {
            return new Replication.InstructionInsert("MR_FILTRE",
                                                     new Replication.Field("no_profil", no_profil),
                                                     new Replication.Field("nom", nom.ToLower()),
                                                     new Replication.RefXMLField("xml_def", XMLFilters),
                                                     new Replication.Field("concerned_tables", CT));
        }

        /// <summary>
        /// Inserts a touch keyboard row with a lowercased label; Donnees is stored as given.
        /// </summary>
        public static Replication.InstructionInsert ClaviersTactile(string Libelle, string Donnees)
        {
            return new Replication.InstructionInsert("ClaviersTactile", new Replication.Field("libelle", Libelle.ToLower()), new Replication.Field("donnees", Donnees));
        }

        /// <summary>
        /// Builds an inventory header insert and, when Code is not empty, a nested first line for
        /// it.
        /// </summary>
        public static Replication.InstructionInsert EntInvBar(string Libelle, string No_Invent, string No_Magasin, DateTime Date, string Code, int Qte)
        {
            // The label is cut to at most 127 characters before lowercasing: a 200-character label
            // keeps its first 127, and a 10-character one is kept whole, because Math.Min stops
            // Substring from running past the end. maj is set to -1 on the header.
            Replication.InstructionInsert objInstructionIns = new Replication.InstructionInsert("entinvbar",
                                                                                                new Replication.Field("libelle", Libelle.Substring(0, Math.Min(Libelle.Length, 127)).ToLower()),
                                                                                                new Replication.Field("no_invent", No_Invent),
                                                                                                new Replication.Field("no_magasin", No_Magasin),
                                                                                                new Replication.Field("maj", -1),
                                                                                                new Replication.Field("date", StringSQL.FormatSQLDate(Date)));
            // An empty Code means a header with no line. A null Code passes this test and then
            // fails on ToLower, so callers must pass "" rather than null.
            if (Code != "")
            {
                // The nested line has no no_entinvbar field, unlike the standalone InvCode method,
                // because it sits inside its header's Instructions list. Its table name is written
                // "InvCode".
                objInstructionIns.Instructions.Add(new Replication.InstructionInsert("InvCode",
                        new Replication.Field("code", Code.ToLower()),
                        new Replication.Field("qte_d", Qte.ToString())));
            }

            return objInstructionIns;
        }

        /// <summary>
        /// Standalone inventory line for an existing header, which is named explicitly by
        /// No_EntInvBar; the quantity is stored as text.
        /// </summary>
        public static Replication.InstructionInsert InvCode(string Code, int Qte, string No_EntInvBar)
        {
            return new Replication.InstructionInsert("invcode",
                                                     new Replication.Field("code", Code.ToLower()),
                                                     new Replication.Field("qte_d", Qte.ToString()),
                                                     new Replication.Field("no_entinvbar", No_EntInvBar));
        }

        /// <summary>
        /// Builds a receipt header with an optional first line and one link row per linked order
        /// number. CdesLiees must not be null; an empty list adds no links.
        /// </summary>
        public static Replication.InstructionInsert EntRecBar(string Libelle, string No_Collection, string No_Magasin, DateTime Date, decimal Coef_PA, OpRec OpRec, string Code, int Qte, decimal PA, decimal PV, System.Collections.Generic.List<string> CdesLiees)
        {
            // coef_pa is formatted by FormatSQLDecimal and flag holds the OpRec enum's numeric
            // value as text; maj is -1 as for the other headers.
            Replication.InstructionInsert objInstructionIns = new Replication.InstructionInsert("entrecbar",
                                                                                                new Replication.Field("libelle", Libelle.ToLower()),
                                                                                                new Replication.Field("no_collection", No_Collection),
                                                                                                new Replication.Field("no_magasin", No_Magasin),
                                                                                                new Replication.Field("date", StringSQL.FormatSQLDate(Date)),
                                                                                                new Replication.Field("coef_pa", StringSQL.FormatSQLDecimal(Coef_PA)),
                                                                                                new Replication.Field("maj", -1),
                                                                                                new Replication.Field("flag", ((int)OpRec).ToString()));
            // Same empty-Code rule as EntInvBar: "" skips the line, while null would fail on
            // ToLower.
            if (Code != "")
            {
                // The nested line carries purchase and sale prices formatted as SQL decimals and a
                // fixed flag of "0", with no parent number field.
                objInstructionIns.Instructions.Add(new Replication.InstructionInsert("reccode",
                        new Replication.Field("code", Code.ToLower()),
                        new Replication.Field("qte_d", Qte.ToString()),
                        new Replication.Field("pa", StringSQL.FormatSQLDecimal(PA)),
                        new Replication.Field("pv", StringSQL.FormatSQLDecimal(PV)),
                        new Replication.Field("flag", "0")));
            }

            // The links are appended after the optional line, so the header's Instructions list
            // holds the line first, then one "lienrecbar" entry per order in list order. Duplicate
            // numbers produce duplicate entries.
            foreach (string No_EntCde in CdesLiees)
            {
                // Each link gets a single no_entcde field; the false argument is passed as given
                // to InstInsertLienMagic.
                objInstructionIns.Instructions.Add(new Replication.InstInsertLienMagic("lienrecbar",
                        new Replication.Field[] { new Replication.Field("no_entcde", No_EntCde) }, false));
            }

            return objInstructionIns;
        }

        /// <summary>
        /// Standalone receipt line tied to the existing header No_EntRecBar, with the same price
        /// formatting and "0" flag as the nested line.
        /// </summary>
        public static Replication.InstructionInsert RecCode(string Code, int Qte, decimal PA, decimal PV, string No_EntRecBar)
        {
            return new Replication.InstructionInsert("reccode",
                                                     new Replication.Field("code", Code.ToLower()),
                                                     new Replication.Field("qte_d", Qte.ToString()),
                                                     new Replication.Field("pa", StringSQL.FormatSQLDecimal(PA)),
                                                     new Replication.Field("pv", StringSQL.FormatSQLDecimal(PV)),
                                                     new Replication.Field("flag", "0"),
                                                     new Replication.Field("no_entrecbar", No_EntRecBar));
        }

        /// <summary>
        /// Builds a movement header whose flag is the OpMvt enum's numeric value, plus an optional
        /// first line.
        /// </summary>
        public static Replication.InstructionInsert EntMvtBar(string Libelle, string No_Collection, string No_Magasin, DateTime Date, OpMvt OpMvt, string Code, int Qte)
        {
            Replication.InstructionInsert objInstructionIns = new Replication.InstructionInsert("entmvtbar",
                                                                                                new Replication.Field("libelle", Libelle.ToLower()),
                                                                                                new Replication.Field("no_collection", No_Collection),
                                                                                                new Replication.Field("no_magasin", No_Magasin),
                                                                                                new Replication.Field("date", StringSQL.FormatSQLDate(Date)),
                                                                                                new Replication.Field("maj", -1),
                                                                                                new Replication.Field("flag", ((int)OpMvt).ToString()));
            // The first line is added only for a non-empty Code, and a null Code fails on ToLower.
            if (Code != "")
            {
                objInstructionIns.Instructions.Add(new Replication.InstructionInsert("mvtcode",
                        new Replication.Field("code", Code.ToLower()),
                        new Replication.Field("qte_d", Qte.ToString())));
            }

            return objInstructionIns;
        }

        /// <summary>
        /// Standalone movement line linked by No_EntMvtBar.
        /// </summary>
        public static Replication.InstructionInsert MvtCode(string Code, int Qte, string No_EntMvtBar)
        {
            return new Replication.InstructionInsert("mvtcode",
                                                     new Replication.Field("code", Code.ToLower()),
                                                     new Replication.Field("qte_d", Qte.ToString()),
                                                     new Replication.Field("no_entmvtbar", No_EntMvtBar));
        }

        /// <summary>
        /// Builds a price change header and, when Code is not empty, a nested price line holding
        /// only the code and the formatted sale price.
        /// </summary>
        public static Replication.InstructionInsert EntPrixBar(string Libelle, string No_Collection, string No_Magasin, DateTime Date, string No_SoldeEntete, string Code, decimal PV, int NDemarque)
        {
            // Unlike the other headers, the flag here comes from OpPrix.Flag applied to the store
            // and the sale header numbers. ndemarque is passed as an int.
            Replication.InstructionInsert objInstructionIns = new Replication.InstructionInsert("entprixbar",
                                                                                                new Replication.Field("libelle", Libelle.ToLower()),
                                                                                                new Replication.Field("no_collection", No_Collection),
                                                                                                new Replication.Field("no_magasin", No_Magasin),
                                                                                                new Replication.Field("date", StringSQL.FormatSQLDate(Date)),
                                                                                                new Replication.Field("no_soldeentete", No_SoldeEntete),
                                                                                                new Replication.Field("maj", -1),
                                                                                                new Replication.Field("flag", OpPrix.Flag(No_Magasin, No_SoldeEntete).ToString()),
                                                                                                new Replication.Field("ndemarque", NDemarque));
            // The same empty-Code rule applies here as in the other header methods.
            if (Code != "")
            {
                objInstructionIns.Instructions.Add(new Replication.InstructionInsert("prixcode",
                        new Replication.Field("code", Code.ToLower()),
                        new Replication.Field("pv", StringSQL.FormatSQLDecimal(PV))));
            }

            return objInstructionIns;
        }

        /// <summary>
        /// Standalone price line linked by No_EntPrixBar, with PV formatted by FormatSQLDecimal.
        /// </summary>
        public static Replication.InstructionInsert PrixCode(string Code, decimal PV, string No_EntPrixBar)
        {
            return new Replication.InstructionInsert("prixcode",
                                                     new Replication.Field("code", Code.ToLower()),
                                                     new Replication.Field("pv", StringSQL.FormatSQLDecimal(PV)),
                                                     new Replication.Field("no_entprixbar", No_EntPrixBar));
        }

        /// <summary>
        /// Builds an "EntMvt" header with capitalised field names and MAJ passed as the text "-1"
        /// rather than the int used by the other headers.
        /// </summary>
        public static Replication.InstructionInsert EntMvt(string Libelle, string No_Invent, string No_Magasin, DateTime Date, string Code, int Qte)
        {
            Replication.InstructionInsert objInstructionIns = new Replication.InstructionInsert("EntMvt",
                                                                                                new Replication.Field("Libelle", Libelle.ToLower()),
                                                                                                new Replication.Field("No_Invent", No_Invent),
                                                                                                new Replication.Field("No_Magasin", No_Magasin),
                                                                                                new Replication.Field("Date", StringSQL.FormatSQLDate(Date)),
                                                                                                new Replication.Field("MAJ", (-1).ToString()));
            // Unlike the other header methods, the line is always added without checking Code, so
            // an empty Code yields a line with an empty code and a null Code fails. The nested
            // "InvCode" line sets MAJ to "0".
            objInstructionIns.Instructions.Add(new Replication.InstructionInsert("InvCode",
                    new Replication.Field("Code", Code.ToLower()),
                    new Replication.Field("QTE_D", Qte.ToString()),
                    new Replication.Field("MAJ", (0).ToString())));

            return objInstructionIns;
        }
    }
}
