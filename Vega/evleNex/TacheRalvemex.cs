/*
 * Runs as a scheduled task that builds up to four fixed-width ASCII text exports from the
 * database: articles, remaining quantities on orders, store transfers and customer orders. Each
 * export enabled in the configuration runs its own SQL query through a SQLDirectReader. The
 * reader's handler writes a "D" header record, one or more records per row and an "F" trailer that
 * holds the record count. Each file is numbered from a counter kept in params_base: ReturnCptFile
 * reads and increments it before the query, and SauveCptFile writes it back through the replicator
 * once the file is closed. The order, transfer and customer-order exports also queue tag updates
 * for untagged records and send them in batches after their file is written. All the files then go
 * out in one SendFiles call, and the temporary copies are deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using Constantes = RepCommon.Constantes;
using RepGestionSQL;
using SQL = RepGestionSQL;
using System.IO;
using System.Text;
using LoadResources;
using TemplateObjet.API;
using norteRo.Metier.Mouvement;

namespace evleNex
{
    /// <summary>
    /// A scheduled task whose settings come from CronArgsRalvemex through _Configuration. Run
    /// overrides the base task's entry point, and every other member here only serves Run.
    /// </summary>
    public class TacheRalvemex : ralrifen_Systeme.Utilitaire.CronTacheWithArgs<CronArgsRalvemex>
    {
        /// <summary>
        /// The two prefixes used by the code subquery in all four exports. Each one is compared
        /// with substr over its own length, so changing either string changes which code every
        /// export picks for an article.
        /// </summary>
        private string DebutCode = "88";
        private string AutreDebutCode = "3663665";
        private Dictionary<string, string> _DicLibelle = new Dictionary<string, string>();
        public TacheRalvemex() : base()
        {
        }

        /// <summary>
        /// Runs the enabled exports in a fixed order: articles, orders, transfers, customer orders.
        /// For each file it adds the temp path to tfiles and the attachment name to cfiles at the
        /// same index, so the two arrays stay paired for SendFiles. It then mails them all at once.
        /// If no export flag is set, the mail is still sent, with empty file arrays.
        /// </summary>
        protected override void Run(ContexteReplicateur ctx, ralrifen_Systeme.Utilitaire.CronTache.CronTacheRunOutArgs OutArgs)
        {
            // Set once at the start and never changed below. A failed query, write or send
            // therefore leaves Run as an exception, not through this flag.
            OutArgs.IsError = false;
            // Declared outside the try so that the finally block can delete every temp file that
            // was added, even when a later export or the send throws.
            var tfiles = new List<string>();
            try
            {
                // Attachment names such as "DA000042.Txt", kept index for index with tfiles. This
                // holds because both lists are appended together right after each Execute.
                var cfiles = new List<string>();
                var cnx = ctx.SqlConnection;
                var _progresstraitment = ctx.ProgressTraitment;
                // Article export: one RAE record and one RAB record for each article of the
                // configured store that has a matching code.
                if (_Configuration.ExportArticle == true)
                {
                    // The counter is taken before the query runs. It is only written back by
                    // SauveCptFile inside the handler, after the file has been closed.
                    int cptfile = ReturnCptFile("ralvemexcptarticle", cnx, _progresstraitment);

                    var sqlans = new StringBuilder();
                    sqlans.Append("SELECT ");
                    sqlans.Append("barre.code, ");
                    sqlans.Append("m.code_modele, n2.libelle, lt.libelle, m.libelle, ");
                    sqlans.Append("c4.libelle, ");
                    sqlans.Append("c3.libelle ");
                    sqlans.Append("FROM article AS a ");
                    sqlans.Append("LEFT JOIN critmod as cm ON (a.no_critmod = cm.no_critmod) ");
                    sqlans.Append("LEFT JOIN niveau2 as n2 ON (n2.no_niveau2 = cm.no_niveau2) ");
                    sqlans.Append("LEFT JOIN modele AS m ON (m.no_modele = cm.no_modele) ");
                    sqlans.Append("LEFT JOIN categorie3 as c3 ON (c3.no_categorie3 = m.no_categorie3) ");
                    sqlans.Append("LEFT JOIN categorie4 as c4 ON (c4.no_categorie4 = m.no_categorie4) ");
                    sqlans.Append("LEFT JOIN libtaille as lt ON (lt.no_libtaille = a.no_libtaille) ");
                    sqlans.Append("LEFT JOIN (");
                    // Per (no_critmod, no_libtaille) pair, this keeps the first element of the
                    // accumulated codes of type 1 that start with one of the two prefixes. The
                    // inner ORDER BY c.code desc is what makes element [1] the greatest such code,
                    // as long as the aggregate keeps its input order. The same subquery is
                    // repeated in the three other exports.
                    sqlans.Append("SELECT  (array_accum(bar.code) :: character(30)[])[1] as code, bar.no_critmod, bar.no_libtaille ");
                    sqlans.Append("FROM (SELECT c.code, cc.no_critmod, cc.no_libtaille ");
                    sqlans.Append("FROM code AS c ");
                    sqlans.Append("LEFT JOIN critcode cc ON (c.no_code = cc.no_code) ");
                    sqlans.AppendFormat("WHERE c.type = 1 AND (substr(c.code, 1, {0}) = '{1}' or substr(c.code, 1, {2}) = '{3}') ", DebutCode.Length, DebutCode, AutreDebutCode.Length, AutreDebutCode);
                    sqlans.Append("ORDER BY c.code desc ");
                    sqlans.Append(") AS bar ");
                    sqlans.Append("GROUP BY bar.no_critmod, bar.no_libtaille");
                    sqlans.Append(") AS barre ON(barre.no_libtaille = a.no_libtaille AND barre.no_critmod = a.no_critmod) ");
                    // Only the configured store's articles are kept. "barre.code IS NOT NULL"
                    // drops articles that have no matching code, which turns the LEFT JOIN on
                    // barre into an inner filter. SqlText doubles any quote in No_Magasin before
                    // it is embedded.
                    sqlans.AppendFormat("WHERE a.no_magasin = '{0}' AND barre.code IS NOT NULL", SqlText(_Configuration.No_Magasin));

                    var exp = new SQL.SQLDirectReader(cnx, sqlans.ToString());
                    var tmpFilename = ctx.GetTempFilename();
                    // The file name is the prefix followed by the counter over six zero-padded
                    // digits. For example, 42 gives "DA000042", which goes into the header and
                    // becomes "DA000042.Txt" as the attachment name.
                    var NomFile = string.Format("DA{0:000000}", cptfile);
                    exp.DatasTraitment += delegate (SQL.SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        // The second argument, false, means overwrite: the temp file is truncated,
                        // not appended to. Encoding.ASCII writes '?' for any character outside
                        // ASCII, such as accented letters in labels.
                        var stwr = new StreamWriter(tmpFilename, false, Encoding.ASCII);
                        try
                        {
                            var Today = DateTime.Now;
                            // Starts at 2 to count the header and trailer, and each data record
                            // adds one. For example, three articles give 2 + 3 × 2 = 8, written as
                            // "000000008" in the trailer.
                            var cptline = 2;
                            var stb = new StringBuilder();
                            stb.Append("D");
                            stb.Append(NomFile.PadRight(20));
                            // The timestamp is yyyyMMddHHmmss with no separators, 14 characters.
                            // It is taken once, so the header and the trailer carry the same time.
                            stb.AppendFormat("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", Today.Year, Today.Month, Today.Day, Today.Hour, Today.Minute, Today.Second);
                            stwr.WriteLine(stb.ToString());

                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();
                                // The columns are read by position, so they must stay in the
                                // SELECT order above: 0 code, 1 model code, 2 niveau2 label, 3
                                // size label, 4 model label, 5 categorie4 label, 6 categorie3
                                // label.
                                var code = SqlDataResult.DataReader.GetString(0);
                                var coderef = SqlDataResult.DataReader.GetString(1);
                                var libnivdeux = SqlDataResult.DataReader.GetString(2);
                                var libref = SqlDataResult.DataReader.GetString(3);
                                var libprob = SqlDataResult.DataReader.GetString(4);
                                var libdimensions = SqlDataResult.DataReader.GetString(5);
                                var libamount = SqlDataResult.DataReader.GetString(6);
                                // The value comes from the categorie3 label through ReturnNum,
                                // which keeps the leading integer. For example, "45 EUR" gives 45,
                                // and a label with no leading digit gives 0.
                                var Valprix = ReturnNum(libamount);
                                var len = 0;
                                var hei = 0;
                                var wid = 0;
                                // The categorie4 label is read as dimensions separated by x or X.
                                // For example, "120x60x45" gives len 120, wid 60 and hei 45. A
                                // label with no separator sets only len. Split never returns an
                                // empty array, so dim[0] always exists.
                                var dim = libdimensions.Split(new char[] { 'x', 'X' });
                                if (dim.Length > 0)
                                    len = ReturnNum(dim[0]);
                                if (dim.Length > 1)
                                    wid = ReturnNum(dim[1]);
                                if (dim.Length > 2)
                                    hei = ReturnNum(dim[2]);

                                stb = new StringBuilder();
                                // Fixed-width record: every text field goes through _PadRight, so
                                // overlong values are cut to the field width instead of shifting
                                // later columns. The trailing "X" closes the record.
                                stb.Append("RAE");
                                stb.Append("M");
                                stb.Append(_PadRight(_Configuration.CodeSociete, 5));
                                stb.Append(_PadRight(code, 16));
                                // Takes the model code and the two labels together through
                                // FormatString.SansChaineVide into one 35-character field.
                                stb.Append(_PadRight(FormatString.SansChaineVide(coderef, libnivdeux, libref), 35));
                                stb.Append(_PadRight(libprob, 70));
                                stb.Append("".PadRight(70));
                                stb.Append("".PadRight(70));
                                stb.Append("".PadRight(70));
                                stb.Append("1");
                                stb.Append("0"); // Vente
                                stb.Append("0"); // Neuf
                                stb.Append("0"); // Unisexe
                                stb.Append("0"); // Sans genre
                                stb.Append("1"); // Europe
                                stb.Append("0"); // Piece et non pas couple
                                stb.Append("A"); // Classe A
                                // The constant numeric fields are zero strings padded on the left
                                // to the width the format expects: 5 digits here, 10 for the next.
                                stb.Append("0".PadLeft(5, '0')); // TVA sur achat
                                stb.Append("0".PadLeft(10, '0')); // Prix Eco
                                // len, wid and hei fill three consecutive 9-character fields
                                // padded on the left with zeros. A negative value, for example
                                // -12, comes out as "000000-12" because the minus sign is padded
                                // like a digit.
                                stb.Append(len.ToString().PadLeft(9, '0')); // Prix Confort (Longueur)
                                stb.Append(wid.ToString().PadLeft(9, '0')); // Poids
                                stb.Append(hei.ToString().PadLeft(9, '0')); // Hauteur
                                stb.Append("0".PadLeft(9, '0')); // Profondeur
                                stb.Append(Valprix.ToString().PadLeft(9, '0')); // Prix moyen
                                stb.Append("".PadLeft(15)); // Temperature mini
                                stb.Append("".PadLeft(15)); // Temperature maxi
                                stb.Append("".PadLeft(15)); // Autre tempe
                                stb.Append("".PadLeft(60)); // Pays de fabrication
                                stb.Append("X");
                                stwr.WriteLine(stb.ToString());
                                cptline++;
                                stb = new StringBuilder();
                                // A second record per article that carries the same code twice:
                                // once in the 16-character code field and once in a 35-character
                                // field.
                                stb.Append("RAB");
                                stb.Append("M");
                                stb.Append(_PadRight(_Configuration.CodeSociete, 5));
                                stb.Append(_PadRight(code, 16));
                                stb.Append(_PadRight(code, 35));
                                stb.Append("".PadLeft(30));
                                stb.Append("X");
                                stwr.WriteLine(stb.ToString());
                                cptline++;
                            }

                            // The trailer repeats the header timestamp after the 9-digit count of
                            // every record written, header and trailer included.
                            stb = new StringBuilder();
                            stb.Append("F");
                            stb.Append(string.Format("{0:000000000}", cptline));
                            stb.AppendFormat("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", Today.Year, Today.Month, Today.Day, Today.Hour, Today.Minute, Today.Second);
                            stwr.WriteLine(stb.ToString());
                        }
                        finally
                        {
                            // Closing in finally releases the file even when reading or formatting
                            // throws. The exception still goes past SauveCptFile, so the counter
                            // is not stored in that case.
                            stwr.Close();
                        }
                        // Stores the number used by this file so that the next run's ReturnCptFile
                        // continues from it. It goes through the replicator at Normal priority, on
                        // its own connection.
                        SauveCptFile(ctx, cptfile, "ralvemexcptarticle");
                    };
                    // Runs the query and hands its result to the handler above. The file is
                    // complete only after this returns, which is why tfiles and cfiles are filled
                    // afterwards.
                    exp.Execute(_progresstraitment);
                    tfiles.Add(tmpFilename);
                    cfiles.Add(NomFile + ".Txt");
                    // Writes an audit entry with the attachment name of the file just produced.
                    ctx.Logs.NF525.Audit110_ExportationDonnees(string.Format("Exportation des articles SED dans le fichier : {0}", NomFile + ".Txt"));
                }
                // Order export: one RPE header for each order number and one RPL record for each
                // order detail row, carrying the quantity still open.
                if (_Configuration.ExportCde == true)
                {
                    int cptfile = ReturnCptFile("ralvemexcptcde", cnx, _progresstraitment);

                    var sqlans = new StringBuilder();
                    sqlans.Append("SELECT ");
                    // The fifth column is ordered minus delivered minus cancelled. For example, 10
                    // ordered, 4 delivered and 1 cancelled give 5. The handler reads it with
                    // GetInt32.
                    sqlans.Append("barre.code, e.no_entcde, min(l.date_liv), l.no_ligcde, d.qt_cde - d.qt_liv - d.qt_ann, e.tag  ");
                    sqlans.Append("FROM detcde AS d ");
                    sqlans.Append("LEFT JOIN ligcde AS l ON(l.no_ligcde = d.no_ligcde) ");
                    sqlans.Append("LEFT JOIN entcde AS e ON(l.no_entcde = e.no_entcde) ");
                    sqlans.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                    sqlans.Append("LEFT JOIN critmod as cm ON (a.no_critmod = cm.no_critmod) ");
                    sqlans.Append("LEFT JOIN (");
                    sqlans.Append("SELECT  (array_accum(bar.code) :: character(30)[])[1] as code, bar.no_critmod, bar.no_libtaille ");
                    sqlans.Append("FROM (SELECT c.code, cc.no_critmod, cc.no_libtaille ");
                    sqlans.Append("FROM code AS c ");
                    sqlans.Append("LEFT JOIN critcode cc ON (c.no_code = cc.no_code) ");
                    sqlans.AppendFormat("WHERE c.type = 1 AND (substr(c.code, 1, {0}) = '{1}' or substr(c.code, 1, {2}) = '{3}') ", DebutCode.Length, DebutCode, AutreDebutCode.Length, AutreDebutCode);
                    sqlans.Append("ORDER BY c.code desc ");
                    sqlans.Append(") AS bar ");
                    sqlans.Append("GROUP BY bar.no_critmod, bar.no_libtaille");
                    sqlans.Append(") AS barre ON(barre.no_libtaille = a.no_libtaille AND barre.no_critmod = a.no_critmod) ");
                    // Keeps the configured store's orders with a matching code and maj = 2, where
                    // the low two bits of flag_type are 0 or 1. For example, flag_type 5 (binary
                    // 101) gives 1 and is kept, while 6 gives 2 and is dropped. Beyond that, an
                    // order passes if its tag is empty or its date_ent is at least NJour days in
                    // the future.
                    sqlans.AppendFormat("WHERE e.no_magasin = '{0}' AND barre.code IS NOT NULL AND maj = 2 AND ((flag_type & 3) = 0 OR (flag_type & 3) = 1) and (e.date_ent - interval '{1} day' >= now() OR e.tag = '') ", SqlText(_Configuration.No_Magasin), SqlText(_Configuration.NJour));
                    // Grouping includes d.no_detcde, so each detail row stays separate while
                    // min(l.date_liv) collapses the delivery date. The ORDER BY puts each order's
                    // rows next to each other, which the header break in the handler depends on.
                    sqlans.Append("GROUP BY barre.code, e.no_entcde, l.no_ligcde, d.qt_cde - d.qt_liv - d.qt_ann, d.no_detcde, e.tag ");
                    sqlans.Append("ORDER BY e.no_entcde, l.no_ligcde, d.no_detcde ");

                    var exp = new SQL.SQLDirectReader(cnx, sqlans.ToString());
                    var tmpFilename = ctx.GetTempFilename();
                    // Gets its own counter key and the "DR" prefix, so order files are numbered
                    // apart from article files.
                    var NomFile = string.Format("DR{0:000000}", cptfile);
                    // Created outside the handler and filled inside it. The tag updates are sent
                    // at the end of that same handler, after the file is closed.
                    var ins = new Instructions();
                    exp.DatasTraitment += delegate (SQL.SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        var stwr = new StreamWriter(tmpFilename, false, Encoding.ASCII);
                        try
                        {
                            var Today = DateTime.Now;
                            var cptline = 2;
                            var stb = new StringBuilder();
                            stb.Append("D");
                            stb.Append(NomFile.PadRight(20));
                            stb.AppendFormat("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", Today.Year, Today.Month, Today.Day, Today.Hour, Today.Minute, Today.Second);
                            stwr.WriteLine(stb.ToString());

                            // Holds the last order number written as a header. The first row
                            // always differs from "", so it always opens a header.
                            var OldNoWeb = "";

                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();
                                var code = SqlDataResult.DataReader.GetString(0);
                                var rnoret = SqlDataResult.DataReader.GetString(1);
                                // The raw entcde number is kept in rnoret as the key for the tag
                                // update, and the "C" prefixed form is written to the file. For
                                // example, 123 becomes "C123".
                                var noret = "C" + rnoret;
                                var dateliv = SqlDataResult.DataReader.GetDateTime(2);
                                var rnoligret = SqlDataResult.DataReader.GetString(3);
                                var noligret = "C" + rnoligret;
                                var qteliv = SqlDataResult.DataReader.GetInt32(4);
                                var rtagret = SqlDataResult.DataReader.GetString(5);

                                StringBuilder stb2 = null;
                                // Writes a header only when the order number changes. Because the
                                // query orders by e.no_entcde, each order gets exactly one header,
                                // followed by all its lines.
                                if (OldNoWeb != noret)
                                {
                                    stb2 = new StringBuilder();
                                    stb2.Append("RPE");
                                    stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                    stb2.Append("RCP");
                                    stb2.Append(_PadRight(noret, 20));
                                    stb2.Append(" ");
                                    stb2.Append("".PadRight(13));
                                    stb2.Append("".PadRight(13));
                                    // The header date is the earliest delivery date of the first
                                    // row of the order, in yyyyMMdd form.
                                    stb2.AppendFormat("{0:0000}{1:00}{2:00}", dateliv.Year, dateliv.Month, dateliv.Day);
                                    stb2.Append("".PadLeft(100));
                                    stb2.Append("X");
                                    stwr.WriteLine(stb2.ToString());
                                    cptline++;
                                    OldNoWeb = noret;

                                    // Only untagged orders are queued. The tag becomes the
                                    // lower-case prefixed number, for example "c123", and the row
                                    // is found by the raw number in rnoret. Tagged orders are
                                    // exported again only while they pass the NJour date
                                    // condition.
                                    if (rtagret == "")
                                        ins.Add(new InstructionUpdate("entcde", new Field[] { new Field("tag", noret.ToLower()) }, rnoret));
                                }
                                stb2 = new StringBuilder();
                                stb2.Append("RPL");
                                stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                stb2.Append("RCP");
                                stb2.Append(_PadRight(noret, 20));
                                stb2.Append(_PadRight(noligret, 20));
                                stb2.Append(_PadRight(code, 16));
                                stb2.Append("STD");
                                // Three sections keep the width at 9 characters whatever the sign:
                                // 5 gives "000000005", -5 gives "-00000005" and 0 gives
                                // "000000000".
                                stb2.Append(string.Format("{0:000000000;-00000000;000000000}", qteliv));
                                stb2.Append("0".PadLeft(9, '0'));
                                stb2.Append("0".PadLeft(9, '0'));
                                stb2.Append("0".PadLeft(9, '0'));
                                stb2.Append("".PadLeft(30));
                                stb2.Append("".PadLeft(30));
                                stb2.Append("X");
                                stwr.WriteLine(stb2.ToString());
                                cptline++;
                            }

                            stb = new StringBuilder();
                            stb.Append("F");
                            stb.Append(string.Format("{0:000000000}", cptline));
                            stb.AppendFormat("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", Today.Year, Today.Month, Today.Day, Today.Hour, Today.Minute, Today.Second);
                            stwr.WriteLine(stb.ToString());
                        }
                        finally
                        {
                            stwr.Close();
                        }
                        SauveCptFile(ctx, cptfile, "ralvemexcptcde");

                        // Sends the queued updates in batches. A batch goes out as soon as it
                        // exceeds 40, so 100 updates leave as 41, 41 and then 18 in the final
                        // flush. Each batch uses Background priority and opens a new connection.
                        Instructions insRalvemex = new Instructions();
                        foreach (Instruction inst in ins)
                        {
                            insRalvemex.Add(inst);
                            if (insRalvemex.Count > 40)
                            {
                                SendToReplicateur(ctx, insRalvemex, Constantes.RepPriorities.Background);
                                insRalvemex.Clear();
                            }
                        }
                        // Sends whatever is left after the loop. When nothing was queued, no call
                        // is made.
                        if (insRalvemex.Count > 0)
                        {
                            SendToReplicateur(ctx, insRalvemex, Constantes.RepPriorities.Background);
                            insRalvemex.Clear();
                        }
                    };
                    exp.Execute(_progresstraitment);
                    tfiles.Add(tmpFilename);
                    cfiles.Add(NomFile + ".Txt");
                    ctx.Logs.NF525.Audit110_ExportationDonnees(string.Format("Exportation des commandes SED dans le fichier : {0}", NomFile + ".Txt"));
                }
                // Transfer export: one OPE header and one OPC comment record per transfer, then an
                // OPL line and an OLC label record for each detail row.
                if (_Configuration.ExportTranfert == true)
                {
                    int cptfile = ReturnCptFile("ralvemexcpttra", cnx, _progresstraitment);

                    var sqlans = new StringBuilder();
                    sqlans.Append("SELECT ");
                    // The quantity is qt_cde minus qt_a. The other columns give the address block
                    // of the store joined through mm.no_magasin, the movement label, the line
                    // code, the model and size labels, the store code, the tag and the country
                    // code.
                    sqlans.Append("barre.code, mm.no_mvtmagasin, min(mm.datevaleur), l.no_mvtlig, d.qt_cde - d.qt_a, ");
                    sqlans.Append("ma.t_nomsociete, ma.adresse1, ma.adresse2, ma.adresse3, ma.code_postal, ma.ville, ma.tel1, ma.mail1,  ");
                    sqlans.Append("e.libelle, l.code_ligne, mo.code_modele, n2.libelle,lt.libelle, ma.code_magasin, mm.tag, p.codeiso ");
                    sqlans.Append("FROM mvtdet AS d ");
                    sqlans.Append("LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) ");
                    sqlans.Append("LEFT JOIN mvtmagasin AS mm ON(l.no_mvtmagasin = mm.no_mvtmagasin) ");
                    sqlans.Append("LEFT JOIN mvtent AS e ON(mm.no_mvtent = e.no_mvtent) ");
                    sqlans.Append("LEFT JOIN article AS ac ON(ac.no_article = d.no_article) ");
                    sqlans.Append("LEFT JOIN libtaille AS lt ON(ac.no_libtaille = lt.no_libtaille) ");
                    sqlans.Append("LEFT JOIN critmod AS cm ON (l.no_critmod = cm.no_critmod) ");
                    sqlans.Append("LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = cm.no_niveau2) ");
                    sqlans.Append("LEFT JOIN modele AS mo ON (mo.no_modele = cm.no_modele) ");
                    sqlans.Append("LEFT JOIN magasin AS ma ON (ma.no_magasin = mm.no_magasin) ");
                    sqlans.Append("LEFT JOIN pays AS p ON (p.no_pays = ma.no_pays) ");
                    sqlans.Append("LEFT JOIN (");
                    sqlans.Append("SELECT  (array_accum(bar.code) :: character(30)[])[1] as code, bar.no_critmod, bar.no_libtaille ");
                    sqlans.Append("FROM (SELECT c.code, cc.no_critmod, cc.no_libtaille ");
                    sqlans.Append("FROM code AS c ");
                    sqlans.Append("LEFT JOIN critcode cc ON (c.no_code = cc.no_code) ");
                    sqlans.AppendFormat("WHERE c.type = 1 AND (substr(c.code, 1, {0}) = '{1}' or substr(c.code, 1, {2}) = '{3}') ", DebutCode.Length, DebutCode, AutreDebutCode.Length, AutreDebutCode);
                    sqlans.Append("ORDER BY c.code desc ");
                    sqlans.Append(") AS bar ");
                    sqlans.Append("GROUP BY bar.no_critmod, bar.no_libtaille");
                    sqlans.Append(") AS barre ON(barre.no_libtaille = ac.no_libtaille AND barre.no_critmod = ac.no_critmod) ");
                    // Selects transfers whose no_magasinlien is the configured store, with a
                    // matching code, maj other than 0 and no cancellation, and typeent equal to
                    // the Transfert value of MetierMvt.TypeRealMvt. It uses the same empty-tag or
                    // NJour-days-ahead condition as the order export.
                    sqlans.AppendFormat("WHERE mm.no_magasinlien = '{0}' AND barre.code IS NOT NULL AND mm.maj <> 0 AND mm.annulation = false and (mm.datevaleur - interval '{1} day' >= now() OR mm.tag = '') AND mm.typeent = {2} ", SqlText(_Configuration.No_Magasin), SqlText(_Configuration.NJour), (int)MetierMvt.TypeRealMvt.Transfert);
                    sqlans.Append("GROUP BY barre.code, mm.no_mvtmagasin, l.no_mvtlig, d.qt_cde, d.qt_a, ma.t_nomsociete, ma.adresse1, ma.adresse2, ma.adresse3, ma.code_postal, ma.ville, ma.tel1, ma.mail1, e.libelle, l.code_ligne, mo.code_modele, n2.libelle,lt.libelle, d.no_mvtdet, ma.code_magasin, mm.tag, p.codeiso ");
                    // Rows of one transfer are kept together by the ordering, which the header
                    // break in the handler depends on.
                    sqlans.Append("ORDER BY mm.no_mvtmagasin, l.no_mvtlig, d.no_mvtdet ");

                    var exp = new SQL.SQLDirectReader(cnx, sqlans.ToString());
                    var tmpFilename = ctx.GetTempFilename();
                    // Uses the "DO" prefix with its own counter key.
                    var NomFile = string.Format("DO{0:000000}", cptfile);
                    var ins = new Instructions();
                    exp.DatasTraitment += delegate (SQL.SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        var stwr = new StreamWriter(tmpFilename, false, Encoding.ASCII);
                        try
                        {
                            var Today = DateTime.Now;
                            var cptline = 2;
                            var stb = new StringBuilder();
                            stb.Append("D");
                            stb.Append(NomFile.PadRight(20));
                            stb.AppendFormat("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", Today.Year, Today.Month, Today.Day, Today.Hour, Today.Minute, Today.Second);
                            stwr.WriteLine(stb.ToString());

                            var OldNoWeb = "";

                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();
                                var code = SqlDataResult.DataReader.GetString(0);
                                var noret1 = SqlDataResult.DataReader.GetString(1);
                                // Column 1 is read twice. As a string it is the key for the tag
                                // update. As an Int64 plus 1000 it is the exported number: for
                                // example, transfer 25 becomes "T1025". Line numbers use the same
                                // offset with the "T" prefix.
                                var noret = "T" + (SqlDataResult.DataReader.GetInt64(1) + 1000).ToString();
                                var dateliv = SqlDataResult.DataReader.GetDateTime(2);
                                var noligret = "T" + (SqlDataResult.DataReader.GetInt64(3) + 1000).ToString();
                                var qteliv = SqlDataResult.DataReader.GetInt32(4);
                                var ExpNom = SqlDataResult.DataReader.GetString(5);
                                var ExpAdres1 = SqlDataResult.DataReader.GetString(6);
                                var ExpAdres2 = SqlDataResult.DataReader.GetString(7);
                                var ExpAdres3 = SqlDataResult.DataReader.GetString(8);
                                var ExpCodePostal = SqlDataResult.DataReader.GetString(9);
                                var ExpVille = SqlDataResult.DataReader.GetString(10);
                                var ExpTel = SqlDataResult.DataReader.GetString(11);
                                var ExpMail = SqlDataResult.DataReader.GetString(12);
                                var ligdesignation = SqlDataResult.DataReader.GetString(13);
                                // The line code is read as Int64 and is later shifted right by 14
                                // bits for the 7-digit line field.
                                var codeligne = SqlDataResult.DataReader.GetInt64(14);

                                var coderef = SqlDataResult.DataReader.GetString(15);
                                var libnivdeux = SqlDataResult.DataReader.GetString(16);
                                var libref = SqlDataResult.DataReader.GetString(17);
                                var rtagret = SqlDataResult.DataReader.GetString(19);

                                // The store code (column 18) is exported in the 13-character field
                                // of the header.
                                var ExpCodePort = SqlDataResult.DataReader.GetString(18);
                                // Only the part after the first '-' of the country code is kept,
                                // cut or padded to 2 characters by _CodeIso.
                                var codeisopays = _CodeIso(SqlDataResult.DataReader.GetString(20));

                                StringBuilder stb2 = null;
                                // Header break on the prefixed transfer number. Since all rows of
                                // one transfer carry the same number, its OPE and OPC records are
                                // written only once.
                                if (OldNoWeb != noret)
                                {
                                    stb2 = new StringBuilder();
                                    stb2.Append("OPE");
                                    stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                    stb2.Append(_PadRight(noret, 20));
                                    stb2.Append("".PadRight(13));
                                    stb2.Append(_PadRight(ExpCodePort, 13));
                                    stb2.Append(_PadRight(ExpNom, 35));
                                    stb2.Append(_PadRight(ExpAdres1, 35));
                                    stb2.Append(_PadRight(ExpAdres2, 35));
                                    stb2.Append(_PadRight(ExpAdres3, 35));
                                    stb2.Append("".PadRight(35));
                                    stb2.Append(_PadRight(ExpCodePostal, 9));
                                    stb2.Append(_PadRight(ExpVille, 35));
                                    // codeisopays is already exactly 2 characters wide from
                                    // _CodeIso, so it is appended without padding.
                                    stb2.Append(codeisopays);
                                    stb2.Append(_PadRight(ExpTel, 20));
                                    stb2.Append(_PadRight(ExpMail, 60));
                                    // Uses PadRight on its own, not _PadRight. A configured
                                    // CodeTransport longer than 13 characters is therefore not cut
                                    // and makes this record longer.
                                    stb2.Append(_Configuration.CodeTransport.PadRight(13));
                                    stb2.Append("".PadRight(13));
                                    stb2.AppendFormat("{0:0000}{1:00}{2:00}", dateliv.Year, dateliv.Month, dateliv.Day);
                                    stb2.Append("".PadRight(20));
                                    stb2.Append("1");
                                    // "0".PadRight(9, '0') gives nine zeros, the same result as
                                    // the PadLeft form used in the other records.
                                    stb2.Append("0".PadRight(9, '0'));
                                    stb2.Append("EUR");
                                    stb2.Append("FR ");
                                    stb2.Append("1");
                                    stb2.Append("0".PadRight(9, '0'));
                                    stb2.Append("".PadRight(15));
                                    stb2.Append("".PadLeft(85));
                                    stb2.Append("X");
                                    stwr.WriteLine(stb2.ToString());
                                    cptline++;
                                    OldNoWeb = noret;
                                    // The tag is the lower-case exported number, for example
                                    // "t1025", and the mvtmagasin row is found by the raw number
                                    // read as a string.
                                    if (rtagret == "")
                                        ins.Add(new InstructionUpdate("mvtmagasin", new Field[] { new Field("tag", noret.ToLower()) }, noret1));

                                    stb2 = new StringBuilder();
                                    // The comment record carries the movement label from mvtent,
                                    // padded or cut to 70 characters, under the fixed "LIV" type.
                                    stb2.Append("OPC");
                                    stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                    stb2.Append(_PadRight(noret, 20));
                                    stb2.Append("LIV");
                                    stb2.Append(_PadRight(ligdesignation, 70));
                                    stb2.Append("X");
                                    stwr.WriteLine(stb2.ToString());
                                    cptline++;
                                }
                                stb2 = new StringBuilder();
                                stb2.Append("OPL");
                                stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                stb2.Append(_PadRight(noret, 20));
                                // The 7-digit line field comes from a right shift by 14 bits. For
                                // example, 49152 >> 14 = 3 gives "0000003", and any value below
                                // 16384 gives "0000000".
                                stb2.Append((codeligne >> 14).ToString().PadLeft(7, '0'));
                                stb2.Append(_PadRight(code, 16));
                                stb2.Append("".PadLeft(15));
                                stb2.Append(string.Format("{0:000000000;-00000000;000000000}", qteliv));

                                stb2.Append(_PadRight(noligret, 20));
                                stb2.Append("".PadLeft(30)); // Libelle facultatif
                                stb2.Append("X");
                                stwr.WriteLine(stb2.ToString());
                                cptline++;
                                stb2 = new StringBuilder();
                                // The label record repeats the shifted line number and carries the
                                // combined model code and labels from FormatString.SansChaineVide,
                                // in 70 characters.
                                stb2.Append("OLC");
                                stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                stb2.Append(_PadRight(noret, 20));
                                stb2.Append((codeligne >> 14).ToString().PadLeft(7, '0'));
                                stb2.Append("LIV");
                                stb2.Append(_PadRight(FormatString.SansChaineVide(coderef, libnivdeux, libref), 70));
                                stb2.Append("X");
                                stwr.WriteLine(stb2.ToString());
                                cptline++;
                            }

                            stb = new StringBuilder();
                            stb.Append("F");
                            stb.Append(string.Format("{0:000000000}", cptline));
                            stb.AppendFormat("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", Today.Year, Today.Month, Today.Day, Today.Hour, Today.Minute, Today.Second);
                            stwr.WriteLine(stb.ToString());
                        }
                        finally
                        {
                            stwr.Close();
                        }
                        // Saves the transfer counter after the file is closed and before the tag
                        // updates are sent.
                        SauveCptFile(ctx, cptfile, "ralvemexcpttra");

                        Instructions insRalvemex = new Instructions();
                        foreach (Instruction inst in ins)
                        {
                            insRalvemex.Add(inst);
                            if (insRalvemex.Count > 40)
                            {
                                SendToReplicateur(ctx, insRalvemex, Constantes.RepPriorities.Background);
                                insRalvemex.Clear();
                            }
                        }
                        if (insRalvemex.Count > 0)
                        {
                            SendToReplicateur(ctx, insRalvemex, Constantes.RepPriorities.Background);
                            insRalvemex.Clear();
                        }
                    };
                    exp.Execute(_progresstraitment);
                    tfiles.Add(tmpFilename);
                    cfiles.Add(NomFile + ".Txt");
                    ctx.Logs.NF525.Audit110_ExportationDonnees(string.Format("Exportation des transferts SED dans le fichier : {0}", NomFile + ".Txt"));
                }
                // Customer-order export: same record layout as transfers. It reuses the
                // "ralvemexcpttra" counter key and the "DO" prefix, so it draws from the same
                // number sequence as the transfer export.
                if (_Configuration.ExportCdeClient == true)
                {
                    int cptfile = ReturnCptFile("ralvemexcpttra", cnx, _progresstraitment);

                    var sqlans = new StringBuilder();
                    sqlans.Append("SELECT ");
                    sqlans.Append("barre.code, e.no_si_entcdecli, e.date_cde, l.no_si_ligcdecli, d.qte_cde - d.qte_annul, ");
                    sqlans.Append("me.nom, ad.adresse1, ad.adresse2, ad.adresse3, ad.code_postal, ad.ville, ad2.tel1, me.mail,  ");
                    // Column 13 is a constant empty string, so the OPC record carries a blank
                    // label. Column 18 (cd.codes) is an array of card codes per member. Each code
                    // is trimmed, and '0' takes the place of a missing code.
                    sqlans.Append("'', l.codeligne, mo.code_modele, n2.libelle,lt.libelle, cd.codes, me.prenom, e.no_si_transporteur, e.refrelais, e.tag, p.codeiso ");
                    sqlans.Append("FROM si_detcdecli AS d ");
                    sqlans.Append("LEFT JOIN si_ligcdecli AS l ON(l.no_si_ligcdecli = d.no_si_ligcdecli) ");
                    sqlans.Append("LEFT JOIN si_entcdecli AS e ON(l.no_si_entcdecli = e.no_si_entcdecli) ");
                    sqlans.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                    sqlans.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
                    sqlans.Append("LEFT JOIN critmod AS cm ON (a.no_critmod = cm.no_critmod) ");
                    sqlans.Append("LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = cm.no_niveau2) ");
                    sqlans.Append("LEFT JOIN modele AS mo ON (mo.no_modele = cm.no_modele) ");
                    sqlans.Append("LEFT JOIN adresses AS ad ON (ad.no_adresses = e.no_adresses) ");
                    sqlans.Append("LEFT JOIN pays AS p ON (ad.no_pays = p.no_pays) ");
                    sqlans.Append("LEFT JOIN membre AS me ON (me.no_membre = e.no_membre) ");
                    sqlans.Append("LEFT JOIN familleclient AS fc ON (me.no_familleclient = fc.no_familleclient) ");
                    sqlans.Append("LEFT JOIN adresses AS ad2 ON (ad2.no_adresses = fc.no_adresses) ");
                    sqlans.Append("LEFT JOIN (");
                    sqlans.Append("SELECT  (array_accum(bar.code) :: character(30)[])[1] as code, bar.no_critmod, bar.no_libtaille ");
                    sqlans.Append("FROM (SELECT c.code, cc.no_critmod, cc.no_libtaille ");
                    sqlans.Append("FROM code AS c ");
                    sqlans.Append("LEFT JOIN critcode cc ON (c.no_code = cc.no_code) ");
                    sqlans.AppendFormat("WHERE c.type = 1 AND (substr(c.code, 1, {0}) = '{1}' or substr(c.code, 1, {2}) = '{3}') ", DebutCode.Length, DebutCode, AutreDebutCode.Length, AutreDebutCode);
                    sqlans.Append("ORDER BY c.code desc ");
                    sqlans.Append(") AS bar ");
                    sqlans.Append("GROUP BY bar.no_critmod, bar.no_libtaille");
                    sqlans.Append(") AS barre ON(barre.no_libtaille = a.no_libtaille AND barre.no_critmod = a.no_critmod) ");
                    // Accumulates every card code of each member into one array. A member without
                    // a card gets no row here, so codes comes back NULL for them.
                    sqlans.Append("LEFT JOIN(SELECT c.no_membre, array_accum(trim(both from COALESCE(co.code, '0'))) AS codes ");
                    sqlans.Append("FROM carte AS c ");
                    sqlans.Append("LEFT JOIN codecarte AS cc ON(c.no_carte = cc.no_carte) ");
                    sqlans.Append("LEFT JOIN code AS co ON(cc.no_code = co.no_code) ");
                    sqlans.Append("GROUP BY c.no_membre ");
                    sqlans.Append(") AS cd ON(cd.no_membre = me.no_membre) ");
                    // Selects the configured site's orders that have a matching code and
                    // typecommande = 0, excluding the two etat values 50 and 51. It uses the same
                    // empty-tag or NJour-days-ahead condition on date_cde as the other exports.
                    sqlans.AppendFormat("WHERE e.no_si_site = '{0}' AND barre.code IS NOT NULL  AND (e.etat <> {1} and e.etat <> {3}) AND e.typecommande = 0 and (e.date_cde - interval '{2} day' >= now() OR e.tag = '') ", SqlText(_Configuration.No_Si_Site), 50, SqlText(_Configuration.NJour), 51);
                    sqlans.Append("ORDER BY e.no_si_entcdecli, l.no_si_ligcdecli, d.no_si_detcdecli ");

                    var exp = new SQL.SQLDirectReader(cnx, sqlans.ToString());
                    var tmpFilename = ctx.GetTempFilename();
                    // Builds the name from the counter read for this export under the shared
                    // "ralvemexcpttra" key.
                    var NomFile = string.Format("DO{0:000000}", cptfile);
                    var ins = new Instructions();
                    exp.DatasTraitment += delegate (SQL.SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        var stwr = new StreamWriter(tmpFilename, false, Encoding.ASCII);
                        try
                        {
                            var Today = DateTime.Now;
                            var cptline = 2;
                            var stb = new StringBuilder();
                            stb.Append("D");
                            stb.Append(NomFile.PadRight(20));
                            stb.AppendFormat("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", Today.Year, Today.Month, Today.Day, Today.Hour, Today.Minute, Today.Second);
                            stwr.WriteLine(stb.ToString());

                            var OldNoWeb = "";

                            // Maps a carrier number to the code to export. When the configuration
                            // lists the same carrier number twice, the first entry is kept and
                            // later ones are skipped.
                            var CodeTransportsNo = new Dictionary<string, string>();

                            foreach (CronArgsRalvemex.CodeTransPort Codetransport in _Configuration.CodeTransPorts)
                            {
                                if (!CodeTransportsNo.ContainsKey(Codetransport.No_Transporteur))
                                    CodeTransportsNo.Add(Codetransport.No_Transporteur, Codetransport.Code);
                            }

                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();
                                var code = SqlDataResult.DataReader.GetString(0);
                                var noret1 = SqlDataResult.DataReader.GetString(1);
                                // The raw order number stays in noret1 as the tag-update key, and
                                // the file gets the "CC" prefixed form. For example, 77 becomes
                                // "CC77".
                                var noret = "CC" + noret1;
                                var dateliv = SqlDataResult.DataReader.GetDateTime(2);
                                var noligret = "CC" + SqlDataResult.DataReader.GetString(3);
                                var qteliv = SqlDataResult.DataReader.GetInt32(4);
                                var ExpNom = SqlDataResult.DataReader.GetString(5);
                                var ExpAdres1 = SqlDataResult.DataReader.GetString(6);
                                var ExpAdres2 = SqlDataResult.DataReader.GetString(7);
                                var ExpAdres3 = SqlDataResult.DataReader.GetString(8);
                                var ExpCodePostal = SqlDataResult.DataReader.GetString(9);
                                var ExpVille = SqlDataResult.DataReader.GetString(10);
                                var ExpTel = SqlDataResult.DataReader.GetString(11);
                                var ExpMail = SqlDataResult.DataReader.GetString(12);
                                var ligdesignation = SqlDataResult.DataReader.GetString(13);
                                var codeligne = SqlDataResult.DataReader.GetInt64(14);

                                var coderef = SqlDataResult.DataReader.GetString(15);
                                var libnivdeux = SqlDataResult.DataReader.GetString(16);
                                var libref = SqlDataResult.DataReader.GetString(17);
                                // A NULL codes value, meaning the member has no card, becomes an
                                // array of one empty string. This keeps tmpcodes[0] valid below.
                                var tmpcodes = SqlDataResult.DataReader.GetValue(18) as string[] ?? new string[] { "" };
                                var prenom = SqlDataResult.DataReader.GetString(19);
                                var notransporteur = SqlDataResult.DataReader.GetString(20);
                                var refrelai = SqlDataResult.DataReader.GetString(21);
                                var rtagret = SqlDataResult.DataReader.GetString(22);
                                var codeisopays = _CodeIso(SqlDataResult.DataReader.GetString(23));

                                var codeliv = "";
                                if (CodeTransportsNo.ContainsKey(notransporteur))
                                    codeliv = CodeTransportsNo[notransporteur];
                                // The name field joins the styled first name and the upper-cased
                                // last name with a space. _PadRight cuts the result to 35
                                // characters in the header.
                                var Nom = FormatString.StylePrenom(prenom) + " " + ExpNom.ToUpper();
                                var LibClient = tmpcodes[0];
                                // Picks the first card code that starts with "099" once padded on
                                // the left with zeros to 13 characters, and otherwise falls back
                                // to the first code. For example, "991234567890" pads to
                                // "0991234567890" and matches, while "99123" pads to
                                // "0000000099123" and does not.
                                foreach (string c in tmpcodes)
                                    if (c.PadLeft(13, '0').Substring(0, 3) == "099")
                                    {
                                        LibClient = c;
                                        break;
                                    }

                                StringBuilder stb2 = null;
                                if (OldNoWeb != noret)
                                {
                                    stb2 = new StringBuilder();
                                    stb2.Append("OPE");
                                    stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                    stb2.Append(_PadRight(noret, 20));
                                    stb2.Append("".PadRight(13));
                                    // The chosen card code goes in the 13-character field that
                                    // holds the store code in transfer headers.
                                    stb2.Append(_PadRight(LibClient, 13));
                                    stb2.Append(_PadRight(Nom, 35));
                                    stb2.Append(_PadRight(ExpAdres1, 35));
                                    stb2.Append(_PadRight(ExpAdres2, 35));
                                    stb2.Append(_PadRight(ExpAdres3, 35));
                                    stb2.Append("".PadRight(35));
                                    stb2.Append(_PadRight(ExpCodePostal, 9));
                                    stb2.Append(_PadRight(ExpVille, 35));
                                    stb2.Append(codeisopays);
                                    stb2.Append(_PadRight(ExpTel, 20));
                                    stb2.Append(_PadRight(ExpMail, 60));
                                    stb2.Append(codeliv.PadRight(13));
                                    // The relay reference fills the 13-character field that is
                                    // left blank in transfer headers.
                                    stb2.Append(_PadRight(refrelai, 13));
                                    stb2.AppendFormat("{0:0000}{1:00}{2:00}", dateliv.Year, dateliv.Month, dateliv.Day);
                                    stb2.Append("".PadRight(20));
                                    stb2.Append("1");
                                    stb2.Append("0".PadRight(9, '0'));
                                    stb2.Append("EUR");
                                    stb2.Append("FR ");
                                    stb2.Append("1");
                                    stb2.Append("0".PadRight(9, '0'));
                                    stb2.Append("".PadRight(15));
                                    stb2.Append("".PadLeft(85));
                                    stb2.Append("X");
                                    stwr.WriteLine(stb2.ToString());
                                    cptline++;
                                    OldNoWeb = noret;
                                    if (rtagret == "")
                                        ins.Add(new InstructionUpdate("si_entcdecli", new Field[] { new Field("tag", noret.ToLower()) }, noret1));

                                    stb2 = new StringBuilder();
                                    stb2.Append("OPC");
                                    stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                    stb2.Append(_PadRight(noret, 20));
                                    stb2.Append("LIV");
                                    stb2.Append(_PadRight(ligdesignation, 70));
                                    stb2.Append("X");
                                    stwr.WriteLine(stb2.ToString());
                                    cptline++;
                                }
                                stb2 = new StringBuilder();
                                stb2.Append("OPL");
                                stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                stb2.Append(_PadRight(noret, 20));
                                // Same 14-bit right shift of the line code as in the transfer
                                // export, zero-padded to 7 digits.
                                stb2.Append((codeligne >> 14).ToString().PadLeft(7, '0'));
                                stb2.Append(_PadRight(code, 16));
                                stb2.Append("".PadLeft(15));
                                stb2.Append(string.Format("{0:000000000;-00000000;000000000}", qteliv));

                                stb2.Append(_PadRight(noligret, 20));
                                stb2.Append("".PadLeft(30)); // Libelle facultatif
                                stb2.Append("X");
                                stwr.WriteLine(stb2.ToString());

                                cptline++;
                                stb2 = new StringBuilder();

                                stb2.Append("OLC");
                                stb2.Append(_PadRight(_Configuration.CodeSociete, 5));
                                stb2.Append(_PadRight(noret, 20));
                                stb2.Append((codeligne >> 14).ToString().PadLeft(7, '0'));
                                stb2.Append("LIV");
                                stb2.Append(_PadRight(FormatString.SansChaineVide(coderef, libnivdeux, libref), 70));
                                stb2.Append("X");
                                stwr.WriteLine(stb2.ToString());

                                cptline++;
                            }
                            stb = new StringBuilder();
                            stb.Append("F");
                            stb.Append(string.Format("{0:000000000}", cptline));
                            stb.AppendFormat("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", Today.Year, Today.Month, Today.Day, Today.Hour, Today.Minute, Today.Second);
                            stwr.WriteLine(stb.ToString());
                        }
                        finally
                        {
                            stwr.Close();
                        }
                        // Saves the counter under the shared key. When both this export and the
                        // transfer export run, both write to the same params_base row.
                        SauveCptFile(ctx, cptfile, "ralvemexcpttra");

                        Instructions insRalvemex = new Instructions();
                        foreach (Instruction inst in ins)
                        {
                            insRalvemex.Add(inst);
                            if (insRalvemex.Count > 40)
                            {
                                SendToReplicateur(ctx, insRalvemex, Constantes.RepPriorities.Background);
                                insRalvemex.Clear();
                            }
                        }
                        if (insRalvemex.Count > 0)
                        {
                            SendToReplicateur(ctx, insRalvemex, Constantes.RepPriorities.Background);
                            insRalvemex.Clear();
                        }
                    };
                    exp.Execute(_progresstraitment);
                    tfiles.Add(tmpFilename);
                    cfiles.Add(NomFile + ".Txt");
                    ctx.Logs.NF525.Audit110_ExportationDonnees(string.Format("Exportation des commandes clients SED dans le fichier : {0}", NomFile + ".Txt"));
                }
                // HTML body of the notification mail. Each sentence goes through
                // LoadPack.Translate or LoadPack.StringFormat, so it follows the loaded language
                // pack.
                var logMail = new StringBuilder();
                logMail.AppendLine("<p class=\"hello\">");
                logMail.AppendLine(LoadPack.Translate("Bonjour,"));
                logMail.AppendLine("</p>");
                logMail.AppendLine("<p>");
                // LoadPack.ProductName is inserted as the {0} argument.
                logMail.AppendLine(LoadPack.StringFormat("Vous recevez ce message car vous êtes marqué comme étant le destinataire d'une tâche automatisée {0} consistant à produire un export de données.", LoadPack.ProductName));
                logMail.AppendLine("</p>");
                logMail.AppendLine("<p>");
                logMail.AppendLine(LoadPack.Translate("Cette exportation étant terminée, vous en trouverez, jointe à ce message électronique, une copie au format CSV."));
                logMail.AppendLine("</p>");
                logMail.AppendLine("<p class=\"sign\">");
                logMail.AppendLine(LoadPack.Translate("Le robot de tâches automatisées."));
                logMail.AppendLine("</p>");

                // An empty configured subject falls back to the translated default. Only
                // string.Empty triggers the fallback, so a null subject is passed on as it is.
                string EmailSubjectLocal = _Configuration.EmailSubject;
                if (EmailSubjectLocal == string.Empty)
                    EmailSubjectLocal = LoadPack.Translate("Exportation de données Polaris terminée");

                // Sends every produced file in one call, taking temp paths from tfiles and
                // attachment names from cfiles by matching index. The temp files are deleted in
                // the finally that follows.
                SendFiles(ctx, _Configuration.URL, _Configuration.EmailAddress, this.NoProfil, "", EmailSubjectLocal, logMail.ToString(), tfiles.ToArray(), cfiles.ToArray(), true, false);
            }
            finally
            {
                //On efface les fichiers temporaires.
                foreach (var tfile in tfiles)
                    File.Delete(tfile);
            }
        }

        /// <summary>
        /// Keeps the leading run of digits and minus signs, skips spaces and stops at the first
        /// other character, then converts. For example, "12 x" gives 12 and "1 2" gives 12. If
        /// there is nothing to convert, as with "abc" or "-", or the text is malformed, as with
        /// "12-3", Convert throws and the catch returns 0.
        /// </summary>
        private int ReturnNum(string donnee)
        {
            var outValue = "";
            var i = 0;
            for (; i < donnee.Length; i++)
            {
                var tmp = donnee[i];
                if ((tmp >= '0' && tmp <= '9') || tmp == '-')
                    outValue += tmp;
                else
                    if (tmp != ' ')
                    break;
            }
            try
            {
                // i is reused: after the loop it held a position, and here it takes the parsed
                // value.
                i = Convert.ToInt32(outValue);
            }
            catch
            {
                i = 0;
            }
            return i;
        }

        /// <summary>
        /// Doubles every single quote so that a value can sit inside a quoted SQL literal; for
        /// example O'Neil becomes O''Neil. Convert.ToString turns a null object into an empty
        /// string.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Wraps a batch of instructions in one Operation with the given priority and executes it
        /// on a new connection, which the using block disposes afterwards. It returns whatever
        /// TraitementOperation returns.
        /// </summary>
        private NoReturns SendToReplicateur(ContexteReplicateur ctx, Instructions Instructions, Constantes.RepPriorities RepPriorities)
        {
            using (var nctx = ctx.GetNewConnexion())
            {
                var DgOperation = new Operation { Priority = RepPriorities };
                DgOperation.Instructions.Add(Instructions);
                return DgOperation.TraitementOperation(nctx, null, OperationWay.Execute);
            }
        }

        /// <summary>
        /// Single-instruction overload with the same steps, used by SauveCptFile to store the file
        /// counter.
        /// </summary>
        private NoReturns SendToReplicateur(ContexteReplicateur ctx, Instruction Instruction, Constantes.RepPriorities RepPriorities)
        {
            using (var nctx = ctx.GetNewConnexion())
            {
                var DgOperation = new Operation { Priority = RepPriorities };
                DgOperation.Instructions.Add(Instruction);
                return DgOperation.TraitementOperation(nctx, null, OperationWay.Execute);
            }
        }

        /// <summary>
        /// Reads the stored counter for the key and returns the next number. No row or an
        /// unreadable value counts as 0, so the first file is 1. For example, "41" gives 42.
        /// Anything outside 1 to 999999 wraps to 1, so "999999" gives 1 and keeps names at six
        /// digits.
        /// </summary>
        private int ReturnCptFile(string Variable, IDbConnection SqlConnection, TemplateObjet.ProgressTraitment Source)
        {
            int cptfile = 0;
            var sqlcpt = new SQL.SQLDirectReader(SqlConnection, string.Format("SELECT params_value FROM params_base WHERE params_key ='{0}'", SqlText(Variable)));
            sqlcpt.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                // Only the first row is read. If the value does not convert, the catch leaves
                // cptfile at 0.
                if (SqlDataResult.DataReader.Read())
                    try
                    {
                        cptfile = Convert.ToInt32(SqlDataResult.DataReader.GetString(0));
                    }
                    catch
                    {
                        //Rien.
                    }
            };
            sqlcpt.Execute(Source);
            cptfile++;
            // Keeps the number within the six digits of the file name format and resets values
            // that are negative or came from a failed read.
            if (cptfile < 1 || cptfile > 999999)
                cptfile = 1;
            return cptfile;
        }

        /// <summary>
        /// Writes the counter under its key in params_base through an InstInsToUpdate instruction,
        /// on a new connection at Normal priority.
        /// </summary>
        private void SauveCptFile(ContexteReplicateur ctx, int CptFile, string Variable)
        {
            var inst = new InstInsToUpdate("params_base", new Field("params_key", Variable), new Field("params_value", CptFile));
            SendToReplicateur(ctx, inst, Constantes.RepPriorities.Normal);
        }

        /// <summary>
        /// Returns exactly Taille characters, padding with spaces or cutting as needed. For
        /// example, ("AB", 5) gives "AB   " and ("ABCDEFG", 5) gives "ABCDE". This keeps every
        /// fixed-width field at its declared size.
        /// </summary>
        private string _PadRight(string Donnee, int Taille)
        {
            return Donnee.PadRight(Taille).Substring(0, Taille);
        }

        /// <summary>
        /// Keeps the text after the first '-' and makes it exactly two characters. For example,
        /// "AA-BB" gives "BB". Without a '-', IndexOf returns -1 and the whole value is kept, so
        /// "FR" stays "FR" and "A" becomes "A ".
        /// </summary>
        private string _CodeIso(string Codeiso)
        {
            return _PadRight(Codeiso.Substring(Codeiso.IndexOf('-') + 1), 2);
        }
    }
}
