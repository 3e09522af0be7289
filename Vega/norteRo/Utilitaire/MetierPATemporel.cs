/*
 * Recomputes moving weighted-average purchase prices for articles touched in a recent window and
 * sends the corrected prices to the replicator. ReCalCul reads every stock, sale and internal
 * movement line of those articles in one query, ordered per article by value date, and replays
 * them through a running stock quantity and stock value held in locals passed by ref. _DefMiseJour
 * values each outgoing or revalued line at the current average; lines that would drive stock below
 * zero wait in a pending list that _TraitementDetEnplus retries after each incoming line.
 * SendModification, called on each article change and once at the end, writes changed line prices
 * and the article's new average, logs them, and resets the shared state.
 */
using norteRo.Metier.Mouvement;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Text;
using System.Collections.Generic;
using RepMetier.API;
using TemplateObjet.API;

namespace norteRo.Utilitaire
{

	public class MetierPATemporel
	{

        /// <summary>
        /// One line to revalue: No is its row id in the table chosen by Type, OldPA the price read
        /// from the database and NewPA the price computed by the replay; SendModification writes
        /// NewPA only when it differs from OldPA.
        /// </summary>
        internal class Infos
        {
            public decimal NewPA;
            public decimal OldPA;
            public long No;
            public int Type;
            public int Qte;
            public Infos(decimal NewPA, decimal OldPA, long No, int Type, int Qte)
            {
                this.NewPA = NewPA;
                this.OldPA = OldPA;
                this.No = No;
                this.Type = Type;
                this.Qte = Qte;
            }
        }


        /// <summary>
        /// Runs only when ContexteMetier.IsTLR. dateRef bounds which articles are recalculated, not
        /// which lines are replayed: every line of a selected article with maj 2 is read back,
        /// whatever its date. recalculRF chooses whether type 2 lines (flag types 133 and 134) are
        /// revalued at the average or counted as entries at their own price.
        /// </summary>
        public void ReCalCul(ContexteMetier ContexteMetier, DateTime? dateRef = null, bool recalculRF = true)
        {
            if (!ContexteMetier.IsTLR) { 
                //pas de recalcul de pa
                return;
            }
            using (ContexteMetier.UseLog("PA-Temp", true, true))
            {
                // no_article stays null until the first row is read and is then compared with each
                // row to detect an article change.
                long? no_article = null, no_magasin = null;
                List<long> listart = new List<long>();
                // A missing date, or one before 1980, falls back to 547.5 days ago (365 × 1.5).
                if (!dateRef.HasValue || dateRef.Value < new DateTime(1980, 1, 1)) dateRef = DateTime.Now.AddDays(-365 * 1.5);
                // Collects each article with a detmvt line (flag type up to 127), mvtdet line or
                // detvte line modified since dateRef; UNION removes duplicates. The same list
                // feeds every IN clause below.
                listart = ContexteMetier.SqlQueryListInt64($"SELECT no_article FROM detmvt WHERE t_lastmodif >= '{StringSQL.FormatSQLDate(dateRef.Value)}' and t_flag_type <= 127 " +
                    $"UNION SELECT no_article FROM mvtdet WHERE t_lastmodif >= '{StringSQL.FormatSQLDate(dateRef.Value)}' " +
                    $"UNION SELECT no_article FROM detvte WHERE t_lastmodif >= '{StringSQL.FormatSQLDate(dateRef.Value)}'");

                StringBuilder requete = new StringBuilder();
                // Each branch of the union tags its rows with a type code that the switch below
                // dispatches on; all branches expose the same nine columns.
                requete.Append("SELECT type, no, paht, qte, datevaleur, keytlr, no_magasin, no_article, pamp FROM (");
                // Type -1 is the article row itself, carrying its current pa and pamp; its
                // 1900-01-01 date makes it sort ahead of the dated movement lines of the same
                // article, so the replay starts from it.
                requete.AppendFormat("SELECT -1 as type, 0 as no, d.pa as paht, 1 as qte, '1900-01-01'::date as datevaleur, 0 as keytlr, d.no_magasin, d.no_article, d.pamp as pamp\r\n" +
					"FROM article as d \r\n" +
					"WHERE d.no_article IN({0})", StringSQL.GenerationIN(listart));

				requete.Append(" UNION ALL ");
                // Type 0: detmvt lines with flag type up to 127, counted as stock entries at their
                // own price. This and the other movement branches read only lines with t_maj (or
                // maj) equal to 2.
                requete.AppendFormat("SELECT 0 as type, no_detmvt as no, d.pa as paht, d.qt_liv as qte, e.date_ent as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp\r\n" +
                    "FROM detmvt as d \r\n" +
                    "LEFT JOIN ligmvt AS l USING(no_ligmvt)\r\n" +
                    "LEFT JOIN entmvt As e USING(no_entmvt)\r\n" +
                    "WHERE d.t_flag_type <= 127 and d.t_maj = 2 and d.no_article IN({0})", StringSQL.GenerationIN(listart)
                );

                requete.Append(" UNION ALL ");
                // Type 1: detmvt lines with flag type 128 to 255, except 133 and 134, revalued at
                // the running average.
                requete.AppendFormat("SELECT 1 as type, no_detmvt as no, d.pa as paht, d.qt_liv as qte, e.date_ent as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp  \r\n" +
                    "FROM detmvt as d \r\n" +
                    "LEFT JOIN ligmvt AS l USING(no_ligmvt)\r\n" +
                    "LEFT JOIN entmvt As e USING(no_entmvt)\r\n" +
                    "WHERE d.t_flag_type > 127 and d.t_flag_type < 256 and d.t_maj = 2 and NOT(t_flag_type >= 133 and t_flag_type <= 134) " +
                    "and d.no_article IN({0})", StringSQL.GenerationIN(listart)
                );

                requete.Append(" UNION ALL ");
                // Type 2: detmvt lines with flag type 133 or 134, handled as type 1 or type 0
                // depending on recalculRF.
                requete.AppendFormat("SELECT 2 as type, no_detmvt as no, d.pa as paht, d.qt_liv as qte, e.date_ent as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp  \r\n" +
					"FROM detmvt as d \r\n" +
                    "LEFT JOIN ligmvt AS l USING(no_ligmvt)\r\n" +
                    "LEFT JOIN entmvt As e USING(no_entmvt)\r\n" +
                    "WHERE d.t_flag_type >= 133 and d.t_flag_type <= 134 and d.t_maj = 2 " +
                    "and d.no_article IN({0})", StringSQL.GenerationIN(listart)
                );

                requete.Append(" UNION ALL ");
                // Type 3: sale lines, whose pamp column is read as their price; the switch negates
                // their quantity because a sale removes stock.
                requete.AppendFormat("SELECT 3 as type, no_detvte as no, pamp as paht, d.qt_vte as qte, d.date_vte as datevaleur, l.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp  \r\n" +
					"FROM detvte as d \r\n" +
					"LEFT JOIN ligvte AS l USING(no_ligvte)\r\n" +
					"LEFT JOIN entvte As e USING(no_entvte) \r\n" +
					"WHERE d.maj = 2 and d.no_article IN({0})", StringSQL.GenerationIN(listart)
				);

                requete.Append(" UNION ALL ");
                // Types 4, 5 and 6 are mvtdet lines with t_typeent 64, 128 and 192; qt_mvt times
                // t_sens gives a signed quantity, so these rows already carry their direction.
                requete.AppendFormat("SELECT 4 as type, no_mvtdet as no, d.paht as paht, d.qt_mvt * d.t_sens as qte, d.t_datevaleur as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp  \r\n" +
					"FROM mvtdet as d \r\n" +
					"LEFT JOIN mvtlig AS l USING(no_mvtlig)\r\n" +
					"LEFT JOIN mvtmagasin As e USING(no_mvtmagasin) \r\n" +
					"WHERE d.t_maj = 2 and d.t_typeent = {1} and d.no_article IN({0})", StringSQL.GenerationIN(listart), 64
				);

				requete.Append(" UNION ALL ");
                requete.AppendFormat("SELECT 5 as type, no_mvtdet as no, d.paht as paht, d.qt_mvt * d.t_sens as qte, d.t_datevaleur as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp  \r\n" +
					"FROM mvtdet as d \r\n" +
					"LEFT JOIN mvtlig AS l USING(no_mvtlig)\r\n" +
					"LEFT JOIN mvtmagasin As e USING(no_mvtmagasin) \r\n" +
					"WHERE d.t_maj = 2 and d.t_typeent = {1} and d.no_article IN({0})", StringSQL.GenerationIN(listart), 128
				);

				requete.Append(" UNION ALL ");
                requete.AppendFormat("SELECT 6 as type, no_mvtdet as no, d.paht as paht, d.qt_mvt * d.t_sens as qte, d.t_datevaleur as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp  \r\n" +
					"FROM mvtdet as d \r\n" +
					"LEFT JOIN mvtlig AS l USING(no_mvtlig)\r\n" +
					"LEFT JOIN mvtmagasin As e USING(no_mvtmagasin) \r\n" +
					"WHERE d.t_maj = 2 and d.t_typeent = {1} and d.no_article IN({0})", StringSQL.GenerationIN(listart), 192
				);

                // Ordering by article first lets the reader detect an article change by comparing
                // consecutive no_article values; within an article, date, keytlr and row number
                // fix the replay order on which the average depends.
                requete.Append(") as liste ORDER BY no_article, datevaleur, keytlr, no");

                // Running state for the current article: stock quantity and stock value, last
                // non-zero entry price, the article's stored pamp, lines already revalued, and
                // outgoing lines still waiting for stock.
                int qtetotal = 0;
                decimal valeurtotal = 0;
                decimal dernierpa = 0, pampold = 0;
                List<Infos> detmodif = new List<Infos>();
                List<Infos> detenplus = new List<Infos>(); 
                // The query is read on a separate connection, while SendModification, called from
                // inside the callback, runs its own queries and replicator sends on
                // ContexteMetier.
                using (var ContexteMetierThread = ContexteMetier.GetNewConnexion())
                {
                    ContexteMetierThread.SQLReader(requete.ToString(), data => {
                        int qte = data.DataReader.GetInt32(data.DataReader.GetOrdinal("qte"));
                        // Zero-quantity lines are skipped entirely: they neither move the average
                        // nor get a new price. The type -1 row has quantity 1, so it always
                        // passes.
                        if (qte == 0) return;

                        long noart = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_article"));
                        // On the first row no_article is null and SendModification returns at
                        // once; afterwards this flushes the previous article before the new one's
                        // state builds up.
                        if (noart != no_article)
                        {
                            //changement d'article
                            SendModification(ContexteMetier, no_article, no_magasin, detenplus, detmodif, ref qtetotal, ref valeurtotal, ref dernierpa, pampold);
                            no_article = noart;
                            // no_magasin comes from the article's first row, normally the type -1
                            // article row, and later routes the replicator instructions.
                            no_magasin = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_magasin"));
                        }

                        var type = data.DataReader.GetInt32(data.DataReader.GetOrdinal("type"));
                        decimal _pa = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("paht"));
                        var noref = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no"));
                        switch (type)
                        {
                            case -1:
                                // Starts the article from its stored purchase price and keeps its
                                // stored pamp to compare the new average against.
                                dernierpa = _pa;
                                pampold = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pamp"));
                                break;

                            case 0:
                            // Entries add their quantity and their value at their own price; e.g.
                            // 10 units at 12 onto empty stock give qtetotal 10 and valeurtotal
                            // 120.
                            case 5:     //sld
                                qtetotal += qte;
                                valeurtotal += qte * _pa;
                                // type is still 2 when a type 2 line arrives through goto case 0
                                // with recalculRF false; such a line is counted but neither sets
                                // the reference price nor releases pending lines.
                                if (type != 2)
                                {
                                    //on stock le pa de la référence
                                    if (_pa != 0) dernierpa = _pa;
                                    // An entry may now cover outgoing lines that were waiting for
                                    // stock, so they are retried in their original order.
                                    _TraitementDetEnplus(ContexteMetier, detenplus, detmodif, ref qtetotal, ref valeurtotal, ref dernierpa);
                                }
                                break;

                            case 1:
                            case 4:     //mvtdet
                            case 6:
                                // A null result means the outgoing quantity exceeds current stock;
                                // the line is parked with its read price as OldPA and is priced
                                // later. An accepted incoming line may release parked lines.
                                if (_DefMiseJour(ContexteMetier, detenplus, detmodif, qte, _pa, noref, type, ref qtetotal, ref valeurtotal, ref dernierpa, out var newpas) == null) detenplus.Add(new Infos(newpas, _pa, noref, type, qte));
                                else if (qte > 0) _TraitementDetEnplus(ContexteMetier, detenplus, detmodif, ref qtetotal, ref valeurtotal, ref dernierpa);
                                break;
                            case 2:
                                // With recalculRF the line is revalued like type 1; otherwise it
                                // is counted as an entry at its own price.
                                if (recalculRF) goto case 1;
                                goto case 0;

                            case 3:
                                // A sale of 3 units becomes -3 and then follows type 1; type stays
                                // 3, so SendModification writes the result to detvte.pamp.
                                qte = -qte;
                                goto case 1;

                        }
                    });
                }
                // Flushes the last article, which no article change follows.
                SendModification(ContexteMetier, no_article, no_magasin, detenplus, detmodif, ref qtetotal, ref valeurtotal, ref dernierpa, pampold);
            }
        }

        /// <summary>
        /// Writes the results of one article's replay, then clears the shared state passed by ref
        /// so the next article starts from zero. Does nothing before the first article has been
        /// read.
        /// </summary>
        private void SendModification(ContexteMetier ContexteMetier, long? no_article, long? no_magasin, List<Infos> detenplus, List<Infos> detmodif, ref int qtetotal, ref decimal valeurtotal, ref decimal dernierpa, decimal pampold)
        {
            if (!no_article.HasValue) return;
            // Lines still waiting for stock when the article ends take the last known entry price,
            // since no average could be computed for them.
            foreach (var det in detenplus) det.NewPA = dernierpa;
            detmodif.AddRange(detenplus);

            List<long> listdetmvt = new List<long>(), listdetvte = new List<long>(), listmvtdet = new List<long>();
            if (no_article.HasValue && detmodif.Count > 0)
            {

                RepGestionBase.Replication.Instructions listinstruct = new Instructions();
                foreach (var det in detmodif)
                {
                    // An unchanged price produces neither an instruction nor a log entry.
                    if (det.NewPA == det.OldPA) continue;
                    // Only types 1, 2, 3, 4 and 6 ever reach detmodif; types 0 and 5 are counted
                    // in the totals but never revalued.
                    switch (det.Type)
                    {
                        case 1:
                        case 2: //detmvt
		                    listinstruct.Add(new InsUpdateMagic("detmvt", new Field[] { new Field("pa", det.NewPA) }, det.No));
                            listdetmvt.Add(det.No);
		                    break;

		                case 3: //detvte
		                    listinstruct.Add(new InsUpdateMagic("detvte", new Field[] { new Field("pamp", det.NewPA) }, det.No));
                            listdetvte.Add(det.No);
		                    break;

		                case 4:
		                case 6: //mvtdet
		                    listinstruct.Add(new InsUpdateMagic("mvtdet", new Field[] { new Field("paht", det.NewPA) }, det.No));
                            listmvtdet.Add(det.No);
		                    break;
		            }
                }

                // All updates for the article go out as one low-priority batch, targeted by the
                // article's store number.
                if (listinstruct.Count > 0)
                {
                    //on envoi sur le réplicateur
                    ContexteMetier.SendToReplicateur(100, listinstruct, RepPriorities.Low, JobTypes.Job, new string[] { no_magasin.ToString() });

                    if (listdetmvt.Count > 0)
                    {
                        // Builds one log line for revalued stock movements: the first row supplies
                        // an article heading from the model code, the four level labels and the
                        // size label, and each row appends its document code, collection, store
                        // and movement type.
                        string message = "";
                        ContexteMetier.SQLReader($"SELECT distinct code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, e.code_ent, col.libelle, ma.code_magasin, e.flag_type, e.date_ent\r\n" +
                             "FROM modele as m \r\n" +
                             "LEFT JOIN critmod as c USING(no_modele)\r\n" +
                             "LEFT JOIN niveau1 as n1 USING(no_niveau1)\r\n" +
                             "LEFT JOIN niveau2 as n2 USING(no_niveau2)\r\n" +
                             "LEFT JOIN niveau3 as n3 USING(no_niveau3)\r\n" +
                             "LEFT JOIN niveau4 as n4 USING(no_niveau4)\r\n" +
                             "LEFT JOIN article as a USING(no_critmod)\r\n" +
                             "LEFT JOIN magasin as ma USING(no_magasin)\r\n" +
                             "LEFT JOIN libtaille as lt USING(no_libtaille)\r\n" +
                             "LEFT JOIN detmvt as d USING(no_article)\r\n" +
                             "LEFT JOIN ligmvt as l USING(no_ligmvt)\r\n" +
                             "LEFT JOIN entmvt as e USING(no_entmvt)\r\n" +
                             "LEFT JOIN collection as col on(col.no_collection = e.no_collection)\r\n" +
                             $"WHERE d.no_detmvt IN({StringSQL.GenerationIN(listdetmvt)})\r\n" +
                             "ORDER BY e.date_ent, e.code_ent\r\n", data =>
                        {
                            int i = 0;
                            if (message == "") message = $"{FormatString.SansChaineVide(data.DataReader.GetString(i++).ToUpper(), data.DataReader.GetString(i++), data.DataReader.GetString(i++), data.DataReader.GetString(i++), data.DataReader.GetString(i++))}-{data.DataReader.GetString(i++).ToUpper()} : ";
                            // The heading is read only on the first row, so the index is set to 6
                            // explicitly for every row to start at the document columns.
                            i = 6;
                            message += string.Format("[{3}] {0} {1} (mag : {2}), ", ProcedureFormatage.PCode(null, null, data.DataReader.GetInt64(i++)), data.DataReader.GetString(i++).ToUpper(), data.DataReader.GetInt32(i++), (TypeMvt)data.DataReader.GetInt32(i++));
                        });
                        // Drops the trailing comma and space left by the last appended row.
                        ContexteMetier.Logs.Info(message.Substring(0, message.Length - 2));
                    }

                    if (listmvtdet.Count > 0)
                    {
                        // Same log layout for revalued mvtdet lines, with the movement subtype
                        // shown through MetierMvt.TypeUniversalMvt.
                        string message = "";

                        ContexteMetier.SQLReader($"SELECT distinct code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, e.code_ent, col.libelle, ma.code_magasin, e.soustype, e.datevaleur\r\n" +
                            "FROM modele as m \r\n" +
                            "LEFT JOIN critmod as c USING(no_modele)\r\n" +
                            "LEFT JOIN niveau1 as n1 USING(no_niveau1)\r\n" +
                            "LEFT JOIN niveau2 as n2 USING(no_niveau2)\r\n" +
                            "LEFT JOIN niveau3 as n3 USING(no_niveau3)\r\n" +
                            "LEFT JOIN niveau4 as n4 USING(no_niveau4)\r\n" +
                            "LEFT JOIN article as a USING(no_critmod)\r\n" +
                            "LEFT JOIN magasin as ma USING(no_magasin)\r\n" +
                            "LEFT JOIN libtaille as lt USING(no_libtaille)\r\n" +
                            "LEFT JOIN mvtdet as d USING(no_article)\r\n" +
                            "LEFT JOIN mvtlig as l USING(no_mvtlig)\r\n" +
                            "LEFT JOIN mvtmagasin as e USING(no_mvtmagasin)\r\n" +
                            "LEFT JOIN collection as col on(col.no_collection = e.no_collection)\r\n" +
                            $"WHERE d.no_mvtdet IN({StringSQL.GenerationIN(listmvtdet)})\r\n" +
                            "ORDER BY e.datevaleur, e.code_ent\r\n", data =>
                        {
                            int i = 0;
                            if (message == "") message = $"{FormatString.SansChaineVide(data.DataReader.GetString(i++).ToUpper(), data.DataReader.GetString(i++), data.DataReader.GetString(i++), data.DataReader.GetString(i++), data.DataReader.GetString(i++))}-{data.DataReader.GetString(i++).ToUpper()} : ";
                            i = 6;
                            message += string.Format("{3} {0} {1} (mag : {2}), ", ProcedureFormatage.PCode(null, null, data.DataReader.GetInt64(i++)), data.DataReader.GetString(i++).ToUpper(), data.DataReader.GetInt32(i++), (MetierMvt.TypeUniversalMvt)data.DataReader.GetInt32(i++));
                        });
                        ContexteMetier.Logs.Info(message.Substring(0, message.Length - 2));
                    }

                    if (listdetvte.Count > 0)
                    {
                        // Same log layout for revalued sale lines, showing the formatted sale-line
                        // number, sale date, store and till.
                        string message = "";
                        ContexteMetier.SQLReader($"SELECT distinct code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, l.no_ligvte, e.date_vte, ma.code_magasin, e.caisse\r\n" +
                                    "FROM modele as m \r\n" +
                                    "LEFT JOIN critmod as c USING(no_modele)\r\n" +
                                    "LEFT JOIN niveau1 as n1 USING(no_niveau1)\r\n" +
                                    "LEFT JOIN niveau2 as n2 USING(no_niveau2)\r\n" +
                                    "LEFT JOIN niveau3 as n3 USING(no_niveau3)\r\n" +
                                    "LEFT JOIN niveau4 as n4 USING(no_niveau4)\r\n" +
                                    "LEFT JOIN article as a USING(no_critmod)\r\n" +
                                    "LEFT JOIN magasin as ma USING(no_magasin)\r\n" +
                                    "LEFT JOIN libtaille as lt USING(no_libtaille)\r\n" +
                                    "LEFT JOIN detvte as d USING(no_article)\r\n" +
                                    "LEFT JOIN ligvte as l USING(no_ligvte)\r\n" +
                                    "LEFT JOIN entvte as e USING(no_entvte)\r\n" +
                                    $"WHERE d.no_detvte IN({StringSQL.GenerationIN(listdetvte)})\r\n" +
                                    "ORDER BY e.date_vte, e.caisse\r\n", data =>
                         {
                             int i = 0;
                             if (message == "") message = $"{FormatString.SansChaineVide(data.DataReader.GetString(i++).ToUpper(), data.DataReader.GetString(i++), data.DataReader.GetString(i++), data.DataReader.GetString(i++), data.DataReader.GetString(i++))}-{data.DataReader.GetString(i++).ToUpper()} : ";
                             i = 6;
                             message += $"[Vente] {ProcedureFormatage.PFormatNF525DocumentTicket(null, null, data.DataReader.GetInt64(i++))} {data.DataReader.GetDateTime(i++):d} (mag : {data.DataReader.GetInt32(i++)} caisse {data.DataReader.GetInt32(i++)}), ";
                         });
                        ContexteMetier.Logs.Info(message.Substring(0, message.Length - 2));
                    }
                }


                // New average: absolute stock value over stock quantity to 4 decimals, e.g. 125
                // over 10 gives 12.5000; with no stock or no value it falls back to the last entry
                // price.
                decimal pamp = Math.Round(qtetotal != 0 && valeurtotal != 0 ? Math.Abs(valeurtotal / qtetotal) : dernierpa, 4);
                if (no_article.HasValue && pampold != pamp)
                {
                    //on modifie l'article
                    Fields fields = new Fields();
                    fields.Add(new Field("pamp", pamp));
                    // With no stock left, the article's purchase price is also reset to the last
                    // entry price.
                    if (qtetotal == 0) fields.Add(new Field("pa", dernierpa));

                    ContexteMetier.SendToReplicateur(new InsUpdateMagic("article", fields.ToArray(), no_article.Value), RepPriorities.Low, JobTypes.Job);
                    string message = "";
                    // Logs the new and old average under the same article heading used above.
                    ContexteMetier.SQLReader($"SELECT distinct code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, code_magasin\r\n" +
                        "FROM modele as m \r\n" +
                        "LEFT JOIN critmod as c USING(no_modele)\r\n" +
                        "LEFT JOIN niveau1 as n1 USING(no_niveau1)\r\n" +
                        "LEFT JOIN niveau2 as n2 USING(no_niveau2)\r\n" +
                        "LEFT JOIN niveau3 as n3 USING(no_niveau3)\r\n" +
                        "LEFT JOIN niveau4 as n4 USING(no_niveau4)\r\n" +
                        "LEFT JOIN article as a USING(no_critmod)\r\n" +
                        "LEFT JOIN magasin as ma USING(no_magasin)\r\n" +
                        "LEFT JOIN libtaille as lt USING(no_libtaille)\r\n" +
                        $"WHERE a.no_article IN({no_article})\r\n", data =>
                        {
                            int i = 0;
                            if (message == "") message = $"{FormatString.SansChaineVide(data.DataReader.GetString(i++).ToUpper(), data.DataReader.GetString(i++), data.DataReader.GetString(i++), data.DataReader.GetString(i++), data.DataReader.GetString(i++))}-{data.DataReader.GetString(i++).ToUpper()} : ";
                            i = 6;
                            message += $"PAMP Fixé à {pamp:0.0000} (mag : {data.DataReader.GetInt32(i++)}) à la place de {pampold:0.0000}";
                        });
                    ContexteMetier.Logs.Info(message);
                }
            }

            // Resets the ref totals and clears both lists; pampold needs no reset because the next
            // article's type -1 row overwrites it.
            valeurtotal = qtetotal = 0;
            dernierpa = 0;
            detmodif.Clear();
            detenplus.Clear();
        }

		/// <summary>
		/// Values one line at the running average and applies it to the totals. An incoming line,
		/// or an outgoing one no larger than the stock, is accepted, added to detmodif and
		/// returned; an outgoing line exceeding stock returns null with newpas 0 and totals
		/// untouched. The divisor is never zero: division is reached only for incoming lines on
		/// non-zero stock or outgoing lines, which need positive stock.
		/// </summary>
		private Infos _DefMiseJour(ContexteMetier ContexteMetier, List<Infos> detenplus, List<Infos> detmodif, int qte, decimal paht, long no, int type, ref int qtetotal, ref decimal valeurtotal, ref decimal dernierpa, out decimal newpas)
		{
            newpas = 0;
			Infos retour = null;
			if ((qte < 0 && -qte <= qtetotal) || qte > 0)
			{
				//on calcul la valorisation du stock
				if (qte > 0 && qtetotal == 0)
				{
					// Incoming onto empty stock: the line takes the last entry price and any
					// leftover value is dropped.
					newpas = dernierpa;
					valeurtotal = 0;
				}
				else
				{
					// Otherwise the average, rounded to the user's decimal setting; e.g. stock 10
					// valued 120 and a sale of -4 give newpas 12, then qtetotal 6 and valeurtotal
					// 72.
					newpas = Math.Abs(Math.Round(valeurtotal / qtetotal, ContexteMetier.UserParams.LocalComportement.TailleDecimal));
				}
				qtetotal += qte;
				valeurtotal += newpas * qte;
                // Zeroing the value at zero stock stops rounding residue from carrying into the
                // next average.
                if (qtetotal == 0) valeurtotal = 0;
                retour = new Infos(newpas, paht, no, type, qte);
				detmodif.Add(retour);
			}
			return retour;
		}

		/// <summary>
		/// Retries parked outgoing lines in their original order after stock has grown, stopping at
		/// the first that still exceeds stock so later lines never overtake it. Accepted lines are
		/// removed after the loop, since the list cannot change while it is enumerated.
		/// </summary>
		private void _TraitementDetEnplus(ContexteMetier ContexteMetier, List<Infos> detenplus, List<Infos> detmodif, ref int qtetotal, ref decimal valeurtotal, ref decimal dernierpa)
		{
			if (detenplus.Count == 0) return;

			List<Infos> listaSupp = new List<Infos>();
			foreach (Infos det in detenplus)
			{
				// det.OldPA is passed as the read price so the line keeps its database value for
				// the later comparison.
				if (_DefMiseJour(ContexteMetier, detenplus, detmodif, det.Qte, det.OldPA, det.No, det.Type, ref qtetotal, ref valeurtotal, ref dernierpa, out decimal newpas) == null) break;
				else listaSupp.Add(det);
			}

			foreach (var det in listaSupp) detenplus.Remove(det);
		}
	}
}
