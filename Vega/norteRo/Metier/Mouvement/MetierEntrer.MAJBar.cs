/*
 * Applies one imported scan file, made of a header row in ent…bar and code lines in …code, to
 * stock data, and returns the log of the run. MAJBar maps the lower-cased Type to a table stem, a
 * log label and a setup step. It then takes one of two paths. A price file linked to a soldeentete
 * only resolves its scanned codes and queues per-store code upserts for replication. Every other
 * file resolves codes, groups lines by critmod into a MetierEntrer built by addenteteMAJBar, and
 * saves it group by group. Both paths then mark the header, send the batch to the replicator and
 * commit or roll back the ContexteMetier transaction. The private properties turn the entry type
 * into the table names used for the detail updates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using RepCommon.CommConvert;

namespace norteRo.Metier.Mouvement
{
    #region Metier

    public partial class MetierEntrer : CMetier, IOptionOArondi 
	{
        /// <summary>
        /// Type picks the file family ("reccde", "rec", "mvt" or "prix", in any letter case) and
        /// NoEntBar is the header id. With ForceMaj false, only lines whose maj is Unchanged or
        /// Inserted are read. Errors are not thrown to the caller: they are written to
        /// ContexteMetier.Logs, and the returned ULogInfo is built from that log.
        /// </summary>
        public static ULogInfo MAJBar(string Type, ContexteReplicateur ContexteMetier, Int64 NoEntBar ,
                                                bool ForceMaj, Dictionary<string, string> ListNo_Fournisseurs)
        {
            // Lower-casing makes the two switches below case-insensitive, so "RecCde" and "reccde"
            // take the same branch. A null Type would throw here, before anything is logged.
            Type = Type.ToLower();
            // fileblock is the stem used in every table name (ent{stem}bar, {stem}code,
            // no_ent{stem}bar). It equals Type except for "reccde", which reads the reception
            // tables, so "reccde" gives entrecbar and reccode.
            string fileblock = Type;
            string optionCloture = "";
            string libLog = "";
            // no_soldeentete is assigned only inside the "prix" case below. Its value after setup
            // decides the path at the test further down: non-null gives the code-only branch, null
            // gives the movement branch.
            Int64? no_soldeentete = null;
            Int32? ndemarque = null;

            // Each known Type gets a log label and an option name here. Any other value falls to
            // the default case, logs a warning and returns at once, before a log scope is opened
            // or any query runs.
            switch (Type)
            {
                case "reccde":
                    libLog = "MAJ-RCDE";
                    fileblock = "rec";
                    optionCloture = "CloRCDE";
                    break;
                case "rec":
                    libLog = "MAJ-MVT";
                    optionCloture = "CloMVT";
                    break;
                case "mvt":
                    libLog = "MAJ-RF";
                    optionCloture = "CloRF";
                    break;
                case "prix":
                    libLog = "MAJ-CHCP";
                    optionCloture = "CloCHCP";
                    break;
                default:
                    ContexteMetier.Logs.Warning(LoadResources.LoadPack.Translate("Type de mise à jour inconnu : " + Type));
                    return new ULogInfo(ContexteMetier.Logs);
            }
            // All work from here to the return runs inside the scope that UseLog opens with the
            // label chosen above. The using statement disposes that scope on every exit, including
            // the return at the end.
            using (ContexteMetier.UseLog(libLog))
            {
                ULog ulog = ContexteMetier.Logs;
                // metierreccde stays null unless a "reccde" file has linked orders. Later this
                // null test chooses between a reception built from those orders and one built from
                // the file header alone.
                MetierRecCde metierreccde = null;
                #region init group
                switch (Type)
                {
                    case "reccde":
                        ulog.Info(LoadResources.LoadPack.Translate("Mise à jour du fichier réception sur commandes"));
                        // lienrecbar ties the reception file header to order headers. NoEntBar is
                        // a long, so it is formatted straight into the SQL text as a number.
                        List<long> liste_no_entcde = ContexteMetier.SqlQueryListInt64(string.Format(@"SELECT no_entcde 
                                                    FROM lienrecbar AS l 
                                                    WHERE no_entrecbar = {0}", NoEntBar)); // fichier réception sur commandes

                        //Si pas de lien alors pas d'insert
                        if (liste_no_entcde.Count > 0)
                        {
                            // Only reached when at least one linked order exists. A "reccde" file
                            // with no link keeps metierreccde null and is processed later exactly
                            // like a header-driven reception.
                            metierreccde = new MetierRecCde();
                            metierreccde.AddEntCde(ContexteMetier, liste_no_entcde);
                            // The reception store is the no_magasin of the entrecbar header. The
                            // object returned by SQLReader is cast to long?, so the header value
                            // passes through as is.
                            metierreccde.SetMagasinReception((long?)ContexteMetier.SQLReader(string.Format(@"SELECT no_magasin FROM entrecbar WHERE no_entrecbar = {0}", NoEntBar)));

                            // The header-based MetierEntrer is built here only as a source of
                            // values. Its label, header dates, collection and PA coefficient are
                            // copied onto the order-based reception, which is then flagged EnCde
                            // as a whole.
                            MetierEntrer metierrec = addenteteMAJBar(Type, ContexteMetier, NoEntBar);
                            metierreccde.SetAllLibelle(metierrec.GetAllLibelle());
                            metierreccde.SetAllDateEnt(metierrec.GetAllDateEnt());
                            metierreccde.SetDefautNoCollection((long)metierrec.GetAllNoCollection());
                            metierreccde.SetAllCoefPa(metierrec.GetAllCoefPa());
                            metierreccde.SetAllFlagType(TypeMvt.EnCde);
                        }
                        break;
                    case "rec":
                        ulog.Info(LoadResources.LoadPack.Translate("Mise à jour du fichier réception"));
                        break;
                    case "mvt":
                        ulog.Info(LoadResources.LoadPack.Translate("Début de la mise à jour du fichier retour fournisseur"));
                        break;
                    case "prix":
                        ulog.Info(LoadResources.LoadPack.Translate("Mise à jour du fichier de changement de prix"));
                        // Reads the price header. For each returned row the callback stores
                        // no_soldeentete, which may be NULL, and ndemarque, which is read with
                        // GetInt32 and so must not be NULL. With no linked soldeentete the
                        // callback stops after those two reads.
                        ContexteMetier.SQLReader(string.Format(@"SELECT no_soldeentete AS e_no_soldeentete, ndemarque AS e_ndemarque FROM entprixbar WHERE no_entprixbar = {0}", NoEntBar), data =>
                        {
                            no_soldeentete = data.DataReader.GetValueOrDefault<long?>("e_no_soldeentete");
                            ndemarque = data.DataReader.GetInt32(data.DataReader.GetOrdinal("e_ndemarque"));
                            if (no_soldeentete == null) return;

                            // If the linked soldeentete has a current encadrement (a positive id),
                            // that encadrement is detached and deleted before the codes are
                            // processed.
                            var rst = ContexteMetier.SqlQueryInt64(string.Format(@" select no_encadrement_en_cours FROM soldeentete WHERE no_soldeentete = {0} ",no_soldeentete));
                            if(rst > 0)
                            {
                                // The detach and delete run on their own connection with their own
                                // BeginTrans/Commit. They are therefore committed or rolled back
                                // apart from the ContexteMetier transaction that the rest of
                                // MAJBar commits later.
                                var upd= ContexteMetier.GetNewConnexion();
                                try
                                {
                                    // The reference in soldeentete is set to null before the
                                    // encadrement row is deleted. As a result, soldeentete is not
                                    // left pointing at a removed row between the two commands.
                                    upd.BeginTrans();
                                    string myquery = string.Format("update soldeentete set no_encadrement_en_cours = null WHERE no_soldeentete = {0} ", no_soldeentete);
                                    upd.SQLCmd(myquery);

                                    myquery = string.Format("delete from encadrement WHERE no_encadrement = {0} ", rst);
                                    upd.SQLCmd(myquery);

                                    
                                    upd.Commit(); 
                                }
                                catch(Exception ex)
                                {
                                    // A failure is logged as critical and rolled back on this
                                    // connection only. It is not rethrown, so the price update
                                    // goes on with no_soldeentete already set.
                                    upd.Logs.Critical("Erreur toute erreur peut planter le programme",ex);
                                    upd.RollBack();

                                }
                                finally
                                {
                                    if(upd != null)
                                        upd.Dispose();
                                }
                            }

                        });
                        break;
                }
                #endregion

                // Only the "prix" setup assigns no_soldeentete, so this branch runs only for price
                // files linked to a soldeentete. Every other file, and a price file without that
                // link, goes to the else branch.
                if (no_soldeentete != null)
                {
                    #region Montée des codes

                    StringBuilder query = new StringBuilder();
                    // Builds the line query. Each {stem}code line is joined to its header, to the
                    // matching code, critcode, critmod and hierarchy labels, and to every
                    // soldemagasin store of the header's soldeentete.
                    query.AppendFormat(@"SELECT DISTINCT t.no_{0}code AS t_no_code, t.code AS t_code, cc.no_critmod as cc_no_critmod, cc.no_libtaille as cc_no_libtaille, ", fileblock);
                    switch (Type)
                    {
                        case "prix":
                            // Type is always "prix" in this branch, so the line's pv and the
                            // article's pva are always part of the select list.
                            query.Append("t.pv AS t_pv, a.pva as t_pva, ");
                            break;
                        default:
                            break;
                    }
                    // c_code is the smallest code that either equals the scanned text and passes
                    // the RetourWhereArticle filter, or equals the scanned text minus its last
                    // character with type 2. Example: a scan "4001234" matches code "4001234"
                    // directly, or code "400123" if that one has type 2.
                    query.AppendFormat("(SELECT min(c.code) FROM code AS c WHERE (c.code = t.code AND {0}) or (c.code = substr(t.code ,1 , length(btrim(t.code)) - 1) and c.type = 2))  AS c_code, ",
                                        ConditionCode.RetourWhereArticle("c"));
                    query.Append("a.no_article AS a_no_article, no_soldemagasin as sm_no_soldemagasin, a.no_magasin as a_no_magasin,  mag.code_magasin AS mag_codemag, ");
                    // cpt counts how many codes with the same text pass the article filter. It is
                    // selected but not read in this branch.
                    query.AppendFormat("c.type, mod.code_modele, n1.libelle AS niv1, n2.libelle AS niv2, n3.libelle AS niv3, n4.libelle AS niv4, lt.libelle AS taille, (SELECT COUNT(*) FROM code AS c1 WHERE c1.code = c.code AND ({0})) AS cpt, marq.no_marque as marq_no_marque, mag.nom as magnom, mag.ville, mag.t_nomsociete ",
                                       ConditionCode.RetourWhereArticle("c1"));
                    query.AppendFormat(", crit.pm as crit_pm, (SELECT array_accum(no_article) FROM article as aa WHERE aa.no_critmod = a.no_critmod and aa.no_magasin = a.no_magasin) as aa_article ");
                    query.AppendFormat("FROM {0}code AS t ", fileblock);
                    query.AppendFormat("LEFT JOIN ent{0}bar AS entt USING(no_ent{0}bar)", fileblock);
                    query.AppendFormat("LEFT JOIN code AS c ON ((c.code = t.code AND {0}) or (c.code = substr(t.code ,1 , length(btrim(t.code)) - 1) and c.type = 2)) ", ConditionCode.RetourWhereArticle("c"));
                    query.Append("LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) ");
                    // soldemagasin is joined through no_soldeentete, so each scanned line can
                    // yield one row per store of the sale. The article join then takes that
                    // store's article for the line's critmod and size.
                    query.Append("LEFT JOIN soldeentete AS se USING(no_soldeentete) ");
                    query.Append("LEFT JOIN soldemagasin AS sm USING(no_soldeentete)  ");

                    query.Append("LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille AND sm.no_magasin = a.no_magasin) ");
                    query.Append("LEFT JOIN critmod AS crit ON (cc.no_critmod = crit.no_critmod) ");
                    query.Append("LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = crit.no_niveau1) ");
                    query.Append("LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = crit.no_niveau2) ");
                    query.Append("LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = crit.no_niveau3) ");
                    query.Append("LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = crit.no_niveau4) ");
                    query.Append("LEFT JOIN libtaille AS lt ON (lt.no_libtaille = cc.no_libtaille) ");
                    query.Append("LEFT JOIN modele AS mod ON (crit.no_modele = mod.no_modele) ");
                    query.Append("LEFT JOIN magasin AS mag ON (sm.no_magasin = mag.no_magasin) ");
                    query.Append("LEFT JOIN marque AS marq ON (marq.no_marque = mod.no_marque) ");
                    // Keeps the lines of this file that are not in quarantine and whose store is
                    // not quarantined. A row is kept only when its store is the header store, or
                    // when the header has no store. Because mag.quarantaine = 0 is tested in
                    // WHERE, rows with no store at all are dropped as well.
                    query.AppendFormat("WHERE t.no_ent{0}bar = {1} AND t.quarantaine = {2} AND mag.quarantaine = 0 and (sm.no_magasin = entt.no_magasin or entt.no_magasin is null)",
                                        fileblock, NoEntBar, (int)TypeQuarantaine.Nothing);
                    // maj is compared as quoted text made from the enum numbers. ForceMaj true
                    // removes this filter, so every line of the file is read again.
                    if (!ForceMaj)
                        query.AppendFormat("AND ( t.maj = '{0}' OR t.maj = '{1}' ) ", (Int32)ERowState.Unchanged, (Int32)ERowState.Inserted);
                    query.Append(" ORDER BY cc.no_critmod, cc.no_libtaille");

                    ///20180507 magasin exp pour tous les magasins
                    ContexteMetier.Transaction(true, false).EvCloture += (s, ez) =>
                    {
                        if(ez.IsChanged || ez.IsTableChanged)
                        {
                            using (ContexteMetier cx = ContexteMetier.GetNewConnexion())
                            {
                                cx.SQLReader<long>("select no_magasin from magasin where quarantaine=0 order by no_magasin", data =>
                                {
                                    ContexteMetier.SendToReplicateur(100, null, RepCommon.Constantes.RepPriorities.Normal, RepCommon.Constantes.JobTypes.SendFile, new string[] { data.ToString() }, false);
                                });
                            }
                        }
                        
                    };
                    //04052018 nouvelle gestion ordre des magasins

                    Instructions ins = new Instructions();
                    // dicmagasin holds one instruction list per key. The keys are group numbers
                    // for articles without a store and store numbers otherwise. After the read,
                    // each list is sent as its own SendFile job with its key as the argument.
                    var dicmagasin = new Dictionary<long, Instructions>();
                    try
                    {

                        // The lines are streamed on a separate connection cn, so the lookups and
                        // code creations through ContexteMetier in the callback do not collide
                        // with the open reader.
                        using (var cn = ContexteMetier.GetNewConnexion())
                        {
                            cn.SQLReader(query.ToString(), data =>
                            {
                                long no_ligcde = data.DataReader.GetInt64(data.DataReader.GetOrdinal("t_no_code"));
                                string code = data.DataReader.GetString(data.DataReader.GetOrdinal("t_code"));
                                long? no_critmod = data.DataReader.GetValueOrDefault<int?>("cc_no_critmod");
                                long? no_libtaille = data.DataReader.GetValueOrDefault<int?>("cc_no_libtaille");

                                string code_mag = data.DataReader.GetString(data.DataReader.GetOrdinal("mag_codemag"));
                                // codecomplet is the code number written into no_codetaille for
                                // this line, and -10 means nothing was resolved. There are three
                                // cases. With no match, a code starting with "0" may be
                                // auto-created. A type 2 match is resolved or created below. Any
                                // other match is logged as a global selection and keeps -10, so no
                                // instruction is queued for it.
                                long codecomplet = -10;
                                bool erreur = false;
                                if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("c_code")))
                                {
                                    if (code.StartsWith("0"))
                                    {
                                        erreur = true;
                                        Int64 autocode, nocodeexistant;
                                        // The lookup uses the scan without its leading zero, for
                                        // example "0123456" becomes "123456". Any existing code
                                        // number found this way is passed to
                                        // AutoCreateCodeFunctions. Single quotes are doubled so
                                        // the text stays one SQL literal.
                                        nocodeexistant = ContexteMetier.SQLReadInt64Opt(string.Format(@"SELECT c.no_code FROM code AS c WHERE (c.code = '{0}')", code.Substring(1).Replace("'", "''")));
                                        if (SQLFunctions.AutoCreateCodeFunctions(ContexteMetier, no_critmod, no_libtaille, ERayonRep.Texcom,
                                                                        out autocode, nocodeexistant, true))
                                        {
                                            codecomplet = autocode;
                                            erreur = false;
                                        }
                                    }

                                    // When creation failed, the missing code is logged. Otherwise,
                                    // a non-null cc_no_critmod on the row replaces codecomplet,
                                    // including a code that was just auto-created.
                                    if (erreur)
                                        ulog.Error(String.Format("ERREUR : Le code «{0}» n'existe pas", code.Trim()));
                                    else if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("cc_no_critmod")))
                                        codecomplet = data.DataReader.GetInt64(data.DataReader.GetOrdinal("cc_no_critmod"));
                                }
                                else if (2 == data.DataReader.GetInt32(data.DataReader.GetOrdinal("type")))
                                {
                                    /// code petalement
                                    /// 20180326 petalement autorisé on créé le code 
                                    //fonction ok si pas celui la verifie si uniquement celui la
                                    //autrement si aucun on le crée
                                    Int64 noautocode, crcode = Convert.ToInt64(data.DataReader.GetValueOrDefault<int?>("cc_no_critmod"));

                                    // A type 2 code is resolved inside its own transaction on a
                                    // new connection. crcode is the row's critmod, and it converts
                                    // to 0 when that is NULL. The resolved number is written to
                                    // codecomplet, or erreur is set when nothing can be found or
                                    // created.
                                    var cd = ContexteMetier.GetNewConnexion();
                                    try
                                    {
	                                    cd.BeginTrans();
	                                    // Collects the no_code of every code row whose text equals
	                                    // the trimmed scan.
	                                    var cnt = cd.SQLReaderInt64(new List<long>(),string.Format(@"select no_code from code where code = '{0}' ", code.Trim().Replace("'", "''")));
	                                    long mymin = Int64.MaxValue;
	                                    // A single match is taken as is. With zero matches the
	                                    // loop below does nothing, mymin stays at Int64.MaxValue,
	                                    // and the code is created instead.
	                                    if(cnt.Count == 1)
	                                    {
	                                        mymin = cnt[0];
	                                    }
	                                    else
	                                    {
		                                    foreach(var entry in cnt)
		                                    {
			                                    // With several matches, the smallest no_code is kept
			                                    // among the candidates (mode 0) whose critmod shares
			                                    // niveau1 with crcode's critmod. Example: candidates
			                                    // 501 and 502, both in the same niveau1, give 501.
			                                    // If only 502 shares it, the result is 502.
			                                    cd.RowReader<Int64,int,int>(String.Format(@" select c.no_code , c1.no_niveau1, c2.no_niveau1
			                                    from code as c 
			                                    left join critcode as cc using(no_code) 
			                                    left join critmod as c1 on c1.no_critmod = cc.no_critmod
			                                    left join critmod as c2 on c2.no_critmod = {1} 
			                                    where no_code = {0}  and mode = 0" ,entry, crcode),row=>
			                                    {
				                                    if(row.Rec[1]== row.Rec[2] && mymin >row.Rec[0])
				                                    {
					                                    mymin =row.Rec[0];
				                                    }
			                                    });
		                                    }
		                                    
	                                    }
	                                    // Int64.MaxValue marks that no candidate qualified. In
	                                    // that case a code is auto-created for crcode and the
	                                    // row's size, and a failure sets erreur.
	                                    if(mymin < Int64.MaxValue)
		                                    codecomplet = mymin;
	                                    else
	                                    {
		                                    if (SQLFunctions.AutoCreateCodeFunctions(ContexteMetier, crcode, no_libtaille, ERayonRep.Texcom, out noautocode,
			                                           -1,true))
			                                    codecomplet = noautocode;
		                                    else
			                                    erreur = true;
	                                    }
	                                    
	                                    // The lookup and creation are committed only when both
	                                    // complete. Any exception rolls back this connection and
	                                    // is rethrown, which ends the reader. It then reaches the
	                                    // outer catch, where the main transaction is rolled back
	                                    // as well.
	                                    cd.Commit();
                                    }
                                    catch(Exception ex)
                                    {
		                                    cd.RollBack();
		                                    throw;
                                    }
                                    finally
                                    {
	                                    cd.Dispose();
                                    }

                                    // On success the resolved number stays in codecomplet. The
                                    // non-error branch only writes a trace to the console.
                                    if (erreur)
                                        ulog.Error(String.Format("ERREUR : Le code «{0}» n'existe pas", code.Trim()));
                                    else if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("cc_no_critmod")))
                                        Console.WriteLine("no critique break {0}",code);
                                }
                                else
                                    ulog.Error(String.Format("ERREUR : Le code «{0}» est une sélection globale", code.Trim()));

                                // A line without critmod or size queues nothing. Its article name
                                // is reported too when an article was joined, and the niv2 and
                                // niv3 labels must then be non-null.
                                if (no_critmod == null || no_libtaille == null)
                                {
                                    ulog.Error(String.Format("ERREUR : Le code «{0}» n'a pas de Modèle ou de taille", code.Trim()));
                                    if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("a_no_article")))
                                        ulog.Error(String.Format("ERREUR : L'article «{0} {1}» n'a pas de no category", data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")),
                                                                                                data.DataReader.GetString(data.DataReader.GetOrdinal("niv3"))));
                                }
                                else
                                {

                                    // An existing code with no article for the store only raises a
                                    // warning. Exceptions from warning are ignored, so one line
                                    // cannot stop the read.
                                    if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("a_no_article")) && !erreur)
                                    {
                                        try { warning(code, code_mag); }
                                        catch { }
                                    }
                                    else
                                    {
                                        // Upserts are queued only for a resolved code that differs
                                        // from the line's own id. -10 (unresolved) and a code
                                        // equal to no_ligcde produce nothing.
                                        if (codecomplet != no_ligcde && codecomplet != -10)
                                        {
                                            long rno_sm;
                                            if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("sm_no_soldemagasin"))) //pour les prix si no_solde_magasin null
                                            {
                                                rno_sm = -1;
                                            }
                                            else
                                            {
                                                rno_sm = data.DataReader.GetInt64(data.DataReader.GetOrdinal("sm_no_soldemagasin"));
                                            }

                                            Instructions inscode = new Instructions();
                                            // No instructions are built when codecomplet is -1.
                                            if (codecomplet != -1)
                                            {
                                                #region maj code

                                                // idinsert is the article's store, or 0 when the
                                                // joined article has none. It chooses between
                                                // fanning out to store groups and targeting one
                                                // store's group.
                                                var mag = data.DataReader.GetValueOrDefault<long?>("a_no_magasin");
                                                var idinsert = mag == null ? 0 : mag.Value;
                                                // The generic code instruction sets no_codetaille,
                                                // quarantaine 0 and maj 2 on the code row whose
                                                // code, type 0 and no_code match this line. It joins
                                                // the main batch only after the per-store copies are
                                                // built.
                                                inscode.Add(new InsUpdateMagic("code", new IField[]{
                                                        new Field ("no_codetaille", TypeField.Auto, 1,codecomplet),
                                                        new Field ("quarantaine", 0),
                                                        new Field ("maj", 2)
                                                    }, Comparaison.AND,
                                                    new Field("code", code), new Field("type", 0), new Field("no_code", TypeField.Auto, 1, no_ligcde)));

                                                // With no store, every group that is not flagged
                                                // AllMagasin receives one copy per member store,
                                                // with maj 0 and that store's no_magasin. All copies
                                                // of a group go into that group's list in
                                                // dicmagasin.
                                                if (idinsert == 0)
                                                {
                                                    foreach (var gpaxe in ListGroup.ListGroupOfMag.Values)
                                                    {
                                                        if (gpaxe.AllMagasin)
                                                            continue;
                                                        Instructions insaxe;
                                                        if (!dicmagasin.ContainsKey(gpaxe.No_groupe))
                                                        {
                                                            dicmagasin.Add(gpaxe.No_groupe, insaxe = new Instructions());
                                                        }
                                                        else
                                                            insaxe = dicmagasin[gpaxe.No_groupe];
                                                        foreach (var magaxe in gpaxe.List_no_mag)
                                                        {
                                                            //20170620 pas besoin de créer tous les codes du moment qu'on créer ceux du magasin, la synchro suivra pour le reste, sauf les articles diplos
                                                            insaxe.Add(new InsUpdateMagic("code", new IField[]{
                                                    new Field ("no_codetaille", TypeField.Auto, 1,codecomplet),
                                                    new Field ("quarantaine", 0),
                                                    new Field ("maj", 0)
                                                }, Comparaison.AND,
                                                new Field("code", code), new Field("type", 0), new Field("no_code", TypeField.Auto, 1, no_ligcde), new Field("no_magasin", TypeField.Auto, 1, magaxe)));

                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // For a known store, its group decides the fan-out.
                                                    // An OtherMagasin group gets a single copy, keyed by
                                                    // the store itself. Any other group gets one copy
                                                    // per member store, each under that store's own key.
                                                    var gp = ListGroup.ListMagOfGroup[idinsert];
                                                    if (gp.OtherMagasin)
                                                    {
                                                        if (!dicmagasin.ContainsKey(idinsert))
                                                        {
                                                            dicmagasin.Add(idinsert, new Instructions());
                                                        }
                                                        Instructions insmag = dicmagasin[idinsert];
                                                        insmag.Add(new InsUpdateMagic("code", new IField[]{
                                                        new Field ("no_codetaille", TypeField.Auto, 1,codecomplet),
                                                        new Field ("quarantaine", 0),
                                                        new Field ("maj", 0)
                                                    }, Comparaison.AND,
                                                    new Field("code", code), new Field("type", 0), new Field("no_code", TypeField.Auto, 1, no_ligcde), new Field("no_magasin", TypeField.Auto, 1, idinsert)));


                                                    }
                                                    else
                                                    {
                                                        foreach (var magdest in gp.List_no_mag)
                                                        {
                                                            if (!dicmagasin.ContainsKey(magdest))
                                                            {
                                                                dicmagasin.Add(magdest, new Instructions());
                                                            }
                                                            Instructions insmag = dicmagasin[magdest];
                                                            insmag.Add(new InsUpdateMagic("code", new IField[]{
                                                        new Field ("no_codetaille", TypeField.Auto, 1,codecomplet),
                                                        new Field ("quarantaine", 0),
                                                        new Field ("maj", 0)
                                                    }, Comparaison.AND,
                                                    new Field("code", code), new Field("type", 0), new Field("no_code", TypeField.Auto, 1, no_ligcde), new Field("no_magasin", TypeField.Auto, 1, magdest)));
                                                        }
                                                    }
                                                }
                                                // The generic instruction is appended to the batch
                                                // that goes out as the Traitement job after the
                                                // read.
                                                ins.AddRange(inscode);
                                                #endregion
                                            }
                                        }
                                    }
                                }
                            });
                        }
                        // The per-group and per-store SendFile jobs are queued after the whole
                        // file has been read and before the main batch is sent.
                        foreach (var entry in dicmagasin)
                        {
                            ContexteMetier.SendToReplicateur(100, entry.Value, RepPriorities.Normal, JobTypes.SendFile, new string[] { entry.Key.ToString() }, false);
                        }
                        // The header row of this file is updated in the same batch, with maj 2 and
                        // quarantaine 1, by its id NoEntBar.
                        ins.Add(new InsUpdateMagic("ent" + fileblock + "bar", new Field[] { new Field("maj", 2),
                                                                                            new Field("quarantaine", 1) },
                                                        NoEntBar));

                        // The batch is sent before the commit, so any exception up to this point
                        // lands in the catches below. A CancelException only rolls back. Any other
                        // exception logs its full text and rolls back. In both cases the method
                        // then goes on to log the end and return the log.
                        ContexteMetier.SendToReplicateur(100, ins, RepPriorities.Normal, JobTypes.Traitement);
                        ContexteMetier.Commit();

                    }
                    catch (CancelException) { ContexteMetier.RollBack(); }
                    catch (Exception ex)
                    {
                        // Annulation de transaction
                        ulog.Error(LoadResources.LoadPack.Translate("Annulation de la mise à jour"));
                        ulog.Error(ex.ToString());

                        ContexteMetier.RollBack();
                    }
                    #endregion

                }
                else
                {
                    #region Montée des codes

                    // dicFournisseur maps a supplier key to a MetierEntrer and is handed to
                    // RedirAdd and Variation. Key 0 is filled only for header-driven EnMvt,
                    // EnRetour or EnPrixAchat receptions. For EnRecCde and EnSortie it starts
                    // empty.
                    Dictionary<long, MetierEntrer> dicFournisseur = new Dictionary<long, MetierEntrer>();
                    // With linked orders, the reception is created from the order reception.
                    // Otherwise it comes from the file header, and its flag type decides bEt.
                    MetierEntrer metierentrer = metierreccde != null ? CreateReception(ContexteMetier, metierreccde) : null;

                    bool bEt = false;
                    if (metierreccde == null)
                    {
                        metierentrer = addenteteMAJBar(Type, ContexteMetier, NoEntBar);
                        bEt = metierentrer.GetAllMvtFlagType() == TypeMvt.EnMvt || metierentrer.GetAllMvtFlagType() == TypeMvt.EnRetour ||
                                        metierentrer.GetAllMvtFlagType() == TypeMvt.EnPrixAchat;
                        if (bEt)
                            dicFournisseur.Add(0, metierentrer);
                    }

                    StringBuilder query = new StringBuilder();
                    query.AppendFormat(@"SELECT DISTINCT t.no_{0}code AS t_no_code, t.code AS t_code, ", fileblock);
                    switch (Type)
                    {
                        case "reccde":
                        case "rec":
                            // Receptions take the line's delivered and ordered quantities, the
                            // line's PA and PV, and the article's pa_hc as a_pa.
                            query.Append("t.qte_d AS t_qte_d, t.qte_m AS t_qte_m, t.pa AS t_pa, t.pv AS t_pv, a.pa_hc AS a_pa, ");
                            break;
                        case "mvt":
                            query.Append("t.qte_d AS t_qte_d, t.qte_m AS t_qte_m, 0 AS t_pa, 0 AS t_pv,  ");

                            // metierentrer is the header-based reception here, because "mvt" never
                            // builds metierreccde. Its flag type chooses which article price
                            // becomes a_pa.
                            switch (metierentrer.GetAllMvtFlagType())
                            {
                                case TypeMvt.EnRetour:
                                    query.Append("a.pamp AS a_pa, ");
                                    break;
                                case TypeMvt.EnSortie:
                                    query.Append("a.pa AS a_pa, ");
                                    break;
                                default:
                                    query.Append("a.pa_hc AS a_pa, ");
                                    break;
                            }
                            // Si retour magasin, PAMP sinon si sortie magasin, PA sinon pour obtenir le PA Ht on doit diviser a.pa par le taux de tva
                            break;
                        case "prix":
                            // For price files, the article's stock stands in as the first quantity
                            // and the second quantity and PA are 0, so later code reads the same
                            // column names for every Type.
                            query.Append("a.stock AS t_qte_d, 0 AS t_qte_m, 0 AS t_pa, t.pv AS t_pv, a.pa_hc AS a_pa,");
                            break;
                    }

                    query.AppendFormat("(SELECT min(c.code) FROM code AS c WHERE (c.code = t.code AND {0}) or (c.code = substr(t.code ,1 , length(btrim(t.code)) - 1) and c.type = 2))  AS c_code, ",
                                        ConditionCode.RetourWhereArticle("c"));
                    query.Append("cc.no_critmod AS cc_no_critmod, cc.no_libtaille AS cc_no_libtaille, ");
                    query.Append("a.no_article AS a_no_article, mag.code_magasin AS mag_codemag, a.stock AS a_stock, ");
                    // lfm_no_fournisseur is the brand's supplier, taken from the subquery joined
                    // below.
                    query.Append("a.pva AS pt_pv, a.pva AS pt_pva, lfm.nofournisseur AS lfm_no_fournisseur, ");
                    query.AppendFormat("c.type, mod.code_modele, n1.libelle AS niv1, n2.libelle AS niv2, n3.libelle AS niv3, n4.libelle AS niv4, lt.libelle AS taille, (SELECT COUNT(*) FROM code AS c1 WHERE c1.code = c.code AND ({0})) AS cpt, marq.no_marque as marq_no_marque, mag.nom as magnom, mag.ville, mag.t_nomsociete, a.pvaht AS pt_pvht ",
                                       ConditionCode.RetourWhereArticle("c1"));
                    query.AppendFormat("FROM {0}code AS t ", fileblock);
                    query.AppendFormat("LEFT JOIN ent{0}bar AS entt USING(no_ent{0}bar)", fileblock);
                    query.AppendFormat("LEFT JOIN code AS c ON ((c.code = t.code AND {0}) or (c.code = substr(t.code ,1 , length(btrim(t.code)) - 1) and c.type = 2)) ", ConditionCode.RetourWhereArticle("c"));
                    query.Append("LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) ");
                    // The article is taken in the header store, or in any store when the header
                    // has none. In the second case one scanned line can yield a row per store.
                    query.Append("LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille AND (entt.no_magasin = a.no_magasin or entt.no_magasin is null)) ");
                    query.Append("LEFT JOIN critmod AS crit ON (cc.no_critmod = crit.no_critmod) ");
                    query.Append("LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = crit.no_niveau1) ");
                    query.Append("LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = crit.no_niveau2) ");
                    query.Append("LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = crit.no_niveau3) ");
                    query.Append("LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = crit.no_niveau4) ");
                    query.Append("LEFT JOIN libtaille AS lt ON (lt.no_libtaille = cc.no_libtaille) ");
                    query.Append("LEFT JOIN modele AS mod ON (crit.no_modele = mod.no_modele) ");
                    query.Append("LEFT JOIN magasin AS mag ON (entt.no_magasin = mag.no_magasin or a.no_magasin = mag.no_magasin) ");
                    query.Append("LEFT JOIN marque AS marq ON (marq.no_marque = mod.no_marque) ");
                    query.Append("LEFT JOIN (");
                    query.Append("SELECT DISTINCT ma.no_marque, ");
                    query.Append("(");
                    // A brand linked to exactly one supplier uses that supplier. A brand with
                    // several links uses its own no_fournisseur. A brand with no link still counts
                    // one row, whose MIN is NULL.
                    query.Append("CASE WHEN count(*) = 1 THEN MIN(fm.no_fournisseur) ELSE ma.no_fournisseur END");
                    query.Append(") as nofournisseur ");
                    query.Append("FROM marque As ma ");
                    query.Append("LEFT JOIN lienfourmarque fm ON(fm.no_marque = ma.no_marque) ");
                    query.Append("GROUP BY ma.no_marque, ma.no_fournisseur ");
                    query.Append(") AS lfm ON(lfm.no_marque = marq.no_marque) ");
                    query.AppendFormat("WHERE t.no_ent{0}bar = {1} AND t.quarantaine = {2} and mag.quarantaine = 0 ",
                                        fileblock, NoEntBar, (int)TypeQuarantaine.Nothing);
                    if (!ForceMaj)
                        query.AppendFormat("AND ( t.maj = '{0}' OR t.maj = '{1}' ) ", (Int32)ERowState.Unchanged, (Int32)ERowState.Inserted);
                    // Sorting by critmod puts every line of a model next to each other. The
                    // grouping on old_no_critmod below relies on this to save each model once,
                    // when its last line has been seen.
                    query.Append("ORDER BY cc.no_critmod, cc.no_libtaille");

                    // old_no_critmod is the critmod of the group being built. It stays null until
                    // the first row arrives, and that null also tells the code after the read
                    // whether anything was processed.
                    long? old_no_critmod = null;
                    int? lines = null;

                    Instructions ins = new Instructions();

                    // diccode gathers the code numbers and line ids met during the read. It and
                    // hcode are passed to rollcode for every line.
                    HashSet<long> diccode = new HashSet<long>();

                    // Same closing handler as in the other branch: a SendFile job is queued for
                    // every non-quarantined store when the transaction reports changes.
                    ContexteMetier.Transaction(true, false).EvCloture += (s, e) =>
                    {
                        if(e.IsTableChanged || e.IsChanged)
                        {
                            using (ContexteMetier cx = ContexteMetier.GetNewConnexion())
                            {
                                cx.SQLReader<long>("select no_magasin from magasin where quarantaine=0 order by no_magasin", data =>
                                {
                                    ContexteMetier.SendToReplicateur(100, null, RepCommon.Constantes.RepPriorities.Normal, RepCommon.Constantes.JobTypes.SendFile, new string[] { data.ToString() }, false);
                                });
                            }
                        }
                    };

                    try
                    {
                        HashSet<long> hcode = new HashSet<long>();
                        using (var cn = ContexteMetier.GetNewConnexion())
                        {
                            cn.SQLReader(query.ToString(), data =>
                            {
                                long no_ligcde = data.DataReader.GetInt64(data.DataReader.GetOrdinal("t_no_code"));
                                string code = data.DataReader.GetString(data.DataReader.GetOrdinal("t_code"));
                                long? no_critmod = data.DataReader.GetValueOrDefault<int?>("cc_no_critmod");
                                long? no_libtaille = data.DataReader.GetValueOrDefault<int?>("cc_no_libtaille");

                                string code_mag = data.DataReader.GetString(data.DataReader.GetOrdinal("mag_codemag"));
                                long codecomplet = -10;
                                bool erreur = false;
                                // Code resolution follows the other branch, except for the type 2
                                // case. Here a type 2 code is always passed to
                                // AutoCreateCodeFunctions, along with the critcode that already
                                // has the same text, critmod and size.
                                if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("c_code")))
                                {
                                    if (code.StartsWith("0"))
                                    {
                                        erreur = true;
                                        Int64 noautocode;
                                        Int64 nocodeexistant = cn.SQLReadInt64Opt(string.Format(@"SELECT c.no_code FROM code AS c WHERE (c.code = '{0}')", code.Substring(1).Replace("'", "''")));
                                        if (SQLFunctions.AutoCreateCodeFunctions(ContexteMetier, no_critmod, no_libtaille, ERayonRep.Texcom, out noautocode, nocodeexistant, true))
                                        {
                                            //Si la création du code réussit, on met à jour  la ligne reçue dans code
                                            codecomplet = noautocode;
                                            erreur = false;
                                        }
                                    }

                                    if (erreur)
                                        ulog.Error(String.Format("ERREUR : Le code «{0}» n'existe pas", code.Trim()));
                                    else if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("cc_no_critmod")))
                                        codecomplet = data.DataReader.GetInt64(data.DataReader.GetOrdinal("cc_no_critmod"));
                                }
                                else if (2 == data.DataReader.GetInt32(data.DataReader.GetOrdinal("type")))
                                {
                                    /// code petalement
                                    Int64 noautocode, crcode = Convert.ToInt64(data.DataReader.GetValueOrDefault<int?>("cc_no_critmod"));

                                    // SQLReader returns an object. When it is not a boxed long,
                                    // for instance when no critcode matches, -1 is passed as the
                                    // existing code. If creation fails, codecomplet stays -10 and
                                    // no error is logged.
                                    long NOcodencours = cn.SQLReader(string.Format(@"SELECT cc.no_critcode FROM code AS c left join critcode as cc using(no_code) WHERE c.code = '{0}' and no_critmod = {1} and no_libtaille = {2} ",
                                                            code.Trim().Replace("'", "''"), crcode, no_libtaille)) as Int64? ?? -1;

                                    if (SQLFunctions.AutoCreateCodeFunctions(ContexteMetier, crcode, no_libtaille, ERayonRep.Texcom, out noautocode,
                                                    NOcodencours, true))
                                    {
                                        //Si la création du code réussit, on met à jour  la ligne reçue dans code
                                        codecomplet = noautocode;
                                    }

                                    if (erreur)
                                        ulog.Error(String.Format("ERREUR : Le code «{0}» n'existe pas", code.Trim()));
                                    else if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("cc_no_critmod")))
                                        Console.WriteLine("no critique break {0}", code);
                                }
                                else
                                    ulog.Error(String.Format("ERREUR : Le code «{0}» est une sélection globale", code.Trim()));
                                // A line without critmod or size only gets an error logged here.
                                // The rest of the callback still runs for it.
                                if (no_critmod == null || no_libtaille == null)
                                {
                                    ulog.Error(String.Format("ERREUR : Le code «{0}» n'a pas de Modèle ou de taille", code.Trim()));
                                    if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("a_no_article")))
                                        ulog.Error(String.Format("ERREUR : L'article «{0} {1}» n'a pas de no category\n", data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")),
                                                                                                    data.DataReader.GetString(data.DataReader.GetOrdinal("niv3"))
                                                                                                    ));
                                }
                                else if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("a_no_article")))
                                {
                                    
                                    // A code with no article in the store can still be created
                                    // when the scan starts with "0". After a successful creation,
                                    // creation_article_ralrifen is run for the critmod in its own
                                    // committed transaction on a new connection.
                                    Int64 noautocode;
                                    erreur = false;
                                    if (code.StartsWith("0"))
                                    {
                                        erreur = true;
                                        var nocodeexistant = cn.SQLReadInt64Opt(string.Format(@"SELECT c.no_code FROM code AS c WHERE (c.code = '{0}')", code.Substring(1).Replace("'", "''")));
                                        if (SQLFunctions.AutoCreateCodeFunctions(ContexteMetier, no_critmod, no_libtaille, ERayonRep.Texcom, out noautocode,
                                                    nocodeexistant, false))
                                        {
                                            //Si la création du code réussit, on met à jour  la ligne reçue dans code
                                            codecomplet = noautocode;
                                            erreur = false;
                                            Console.WriteLine("traitement articoti " + code);
                                            using (var crea = cn.GetNewConnexion())
                                            {
                                                crea.BeginTrans();
                                                crea.SQLCmd(string.Format(@"select creation_article_ralrifen({0}); ",no_critmod.Value));
                                                crea.Commit();
                                            }
                                        }
                                    }
                                    // On failure the line gets codecomplet -1, is logged as
                                    // missing and is added to diccode.
                                    if (erreur)
                                    {
                                        codecomplet = -1;
                                        ulog.Error(String.Format("ERREUR : Le code «{0}» n'existe pas", code.Trim()));
                                        diccode.Add(no_ligcde);
                                    }
                                    else if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("a_no_article")))
                                        codecomplet = data.DataReader.GetInt64(data.DataReader.GetOrdinal("cc_no_critmod"));
                                }

                                // pva and prixva are both the article's pva, and prix_ht is its
                                // pvaht. stock defaults to 0 when the article has none.
                                decimal pva = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pt_pva"));
                                decimal prixva = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pt_pv"));
                                decimal prix_ht = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pt_pvht"));
                                int stock = data.DataReader.GetValueOrDefault<int?>("a_stock") ?? 0;
                                decimal coefva = coefvente(pva, prixva, prix_ht);
                                int cpt = data.DataReader.GetInt32(data.DataReader.GetOrdinal("cpt"));
                                // codercode is rollcode's answer for this line. It suppresses the
                                // missing-article warning below and is passed to Variation for
                                // every Type except "prix".
                                bool codercode = rollcode(cn, diccode, hcode, no_ligcde);
                                // Any resolved value that differs from the line id goes into
                                // diccode, -10 and -1 included.
                                if (codecomplet != no_ligcde)
                                    diccode.Add(codecomplet);

                                // pour le premier modèle
                                if (old_no_critmod == null)
                                {
                                    // The first row opens the first model group: its critmod is
                                    // added with the sales price excluding tax, variations are
                                    // reset to ArticleBase and the article list is cleared.
                                    old_no_critmod = no_critmod;
                                    metierentrer.AddCritique((long)no_critmod, prix_ht);
                                    metierentrer.SetAllVariationArt(VariationArt.ArticleBase);
                                    metierentrer.RazArticle();
                                }

                                // A new critmod closes the previous group before the new one
                                // opens. Example: rows 10, 10, 12. Group 10 collects two rows and
                                // is saved when the first 12 row arrives. The -10 test uses the
                                // current row's codecomplet: when it is -10, the group is marked
                                // in/out instead of being saved, and the new critmod is not added.
                                if (no_critmod != old_no_critmod)
                                {
                                    if (codecomplet == -10)
                                        metierentrer.SetAllInOut(true);
                                    else
                                        metierentrer.Sauvegarde(ContexteMetier, true);

                                    // The supplier redirection is recorded for the new critmod
                                    // with every wildcard (any code, any purchase, any reference),
                                    // using dicFournisseur.
                                    RedirAdd((int)no_critmod, MetierEntrer.CritereAchat.AnyCode, 0, MetierEntrer.TypeAchat.AnyAchat, 0, BinCode.AnyRef, dicFournisseur);
                                    old_no_critmod = no_critmod;

                                    if (codecomplet != -10)
                                        metierentrer.AddCritique((long)no_critmod, prix_ht);
                                    else
                                        metierentrer.SetAllInOut(true);

                                    metierentrer.SetAllVariationArt(VariationArt.ArticleBase);
                                    metierentrer.RazArticle();
                                }
                                // Only lines whose code exists or was created reach the article
                                // and detail updates.
                                if (!erreur)//Si Code non Existant pas de mise à jour article
                                {
                                    // With no article, only a warning is raised, on a new
                                    // connection. It is skipped when rollcode returned true or
                                    // when the code equals the line id.
                                    if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("a_no_article")))
                                    {
                                        /// pas de variation en prix pour les articles n'existant pas // ce qui n'existe pas ne peux pas être changé 
                                        if(!codercode && codecomplet != no_ligcde)
                                            warning(ContexteMetier.GetNewConnexion(), code, code_mag);
                                    }
                                    else
                                    {
                                        // A resolved code that differs from the line id adds one
                                        // element to the current group. The element type depends
                                        // on the file: EltRecCde for receptions, EltMvt for
                                        // movements, EltPrix for prices. All three are built from
                                        // the same row values.
                                        if (codecomplet != no_ligcde && codecomplet != -10)
                                        {
                                            diccode.Add(codecomplet);
                                            switch (Type)
                                            {
                                                case "reccde":
                                                case "rec":
                                                    Variation(metierentrer, new EltRecCde(no_ligcde, data.DataReader.GetInt64(data.DataReader.GetOrdinal("a_no_article")), code, (Int64)no_critmod,
                                                                                        (Int64)no_libtaille, data.DataReader.GetValueOrDefault<decimal?>("t_pv") ?? 0,
                                                                                        prix_ht, data.DataReader.GetValueOrDefault<decimal?>("a_pa") ?? 0,
                                                                                        data.DataReader.GetValueOrDefault<decimal?>("cc_no_libtaille") ?? 0,
                                                                                        prixva, stock,
                                                                                        no_libtaille?.ToString() ?? "",
                                                                                       cpt, (int)(no_libtaille ?? 0),
                                                                                       data.DataReader.GetInt64(data.DataReader.GetOrdinal("marq_no_marque"))),
                                                                                       data, dicFournisseur, Type, codercode);
                                                    break;
                                                case "mvt":
                                                    Variation(metierentrer, new EltMvt(no_ligcde, data.DataReader.GetInt64(data.DataReader.GetOrdinal("a_no_article")), code, (Int64)no_critmod,
                                                                                        (Int64)no_libtaille, data.DataReader.GetValueOrDefault<decimal?>("t_pv") ?? 0,
                                                                                        prix_ht, data.DataReader.GetValueOrDefault<decimal?>("a_pa") ?? 0,
                                                                                        data.DataReader.GetValueOrDefault<decimal?>("cc_no_libtaille") ?? 0,
                                                                                        prixva, stock,
                                                                                        no_libtaille?.ToString() ?? "",
                                                                                       cpt, (int)(no_libtaille ?? 0),
                                                                                       data.DataReader.GetInt64(data.DataReader.GetOrdinal("marq_no_marque"))),
                                                                                       data, dicFournisseur, Type, codercode);
                                                    break;
                                                case "prix":
                                                    Variation(metierentrer, new EltPrix(no_ligcde, data.DataReader.GetInt64(data.DataReader.GetOrdinal("a_no_article")), code, (Int64)no_critmod,
                                                                                        (Int64)no_libtaille, data.DataReader.GetValueOrDefault<decimal?>("t_pv") ?? 0,
                                                                                        prix_ht, data.DataReader.GetValueOrDefault<decimal?>("a_pa") ?? 0,
                                                                                        data.DataReader.GetValueOrDefault<decimal?>("cc_no_libtaille") ?? 0,
                                                                                        prixva, stock,
                                                                                        no_libtaille?.ToString() ?? "",
                                                                                       cpt, (int)(no_libtaille ?? 0),
                                                                                       data.DataReader.GetInt64(data.DataReader.GetOrdinal("marq_no_marque"))),
                                                                                       data, dicFournisseur, Type, false);
                                                    break;
                                            }
                                        }
                                        else if (codecomplet != -10)
                                        {
                                            // When the resolved code equals the line id, a "mvt"
                                            // file checks whether this store and critmod are
                                            // already in the reception. If so, the scanned line is
                                            // deleted straight through cn and reported as
                                            // appearing several times.
                                            switch (Type)
                                            {
                                                case "mvt":
                                                    if (metierentrer.IsInMagasin(data.DataReader.GetInt64(data.DataReader.GetOrdinal("a_no_magasin")), (long)no_critmod))
                                                    {
                                                        if (Type != "rec" && no_ligcde != -10)
                                                        {
                                                            cn.SQLCmd(string.Format(@"delete from ligmvtbar where no_ligmvtbar = {0}", no_ligcde));

                                                            ulog.Error(String.Format("ERREUR : Le code «{0}» est present plusieurs fois dans ce mvt", code.Trim()));
                                                            Console.WriteLine("{0} {1}", code, no_ligcde);
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                        // The detail row of this file gets both quantities (0 when
                                        // missing) and no_codetaille, which is -1 when the code
                                        // stayed -10. Example: for a non-Cde entry the table is
                                        // detmvtbar, the fields are qt_liv and qt_liv2, and the
                                        // row is found by no_detmvt and no_entmvt.
                                        if (codecomplet != no_ligcde)
                                        {
                                            long no_lig = codecomplet == -10 ? -1 : codecomplet;
                                            ins.Add(new InsUpdateMagic(metierentrer.DetTable + "bar", new IField[]{
                                                        new Field (metierentrer.QteTable, TypeField.Reel, 1, data.DataReader.GetValueOrDefault<decimal?>("t_qte_d") ?? 0),
                                                        new Field (metierentrer.QteTable + "2", TypeField.Reel, 1, data.DataReader.GetValueOrDefault<decimal?>("t_qte_m") ?? 0),
                                                        new Field ("no_codetaille", TypeField.Auto, 1,no_lig)}, Comparaison.AND,
                                                    new Field("no_" + metierentrer.DetTable, no_ligcde),
                                                    new Field("no_" + metierentrer.EntTable, TypeField.Auto, 1, NoEntBar)));
                                        }
                                    }
                                }
                            });
                        }

                        // The last group is never closed inside the loop, so it is saved here with
                        // the TabInter flag. Nothing is saved when the file produced no rows.
                        if (old_no_critmod != null)
                        {
                            metierentrer.SetAllFlagMaj(OpMaj.TabInter);
                            metierentrer.Sauvegarde(ContexteMetier, true);
                        }

                        // The order-based reception is saved first and then closed.
                        if (metierreccde != null)
                        {
                            metierreccde.Sauvegarde(ContexteMetier, null);
                            metierreccde.Cloture(ContexteMetier);

                        }

                        // As in the other branch, the header is marked with maj 2 and quarantaine
                        // 1 in the batch, the batch is sent as a Traitement job, and then the main
                        // transaction is committed.
                        ins.Add(new InsUpdateMagic("ent" + fileblock + "bar", new Field[] { new Field("maj", 2),
                                                                                            new Field("quarantaine", 1) },
                                                        NoEntBar));

                        ContexteMetier.SendToReplicateur(100, ins, RepPriorities.Normal, JobTypes.Traitement);
                        ContexteMetier.Commit();

                    }
                    catch (CancelException) { ContexteMetier.RollBack(); }
                    catch (Exception ex)
                    {
                        // Annulation de transaction
                        ulog.Error(LoadResources.LoadPack.Translate("Annulation de la mise à jour"));
                        ulog.Error(ex.ToString());

                        ContexteMetier.RollBack();
                    }
                    #endregion
                }

                // Logged whether the update committed or was rolled back. Callers learn the
                // outcome only from the returned log.
                ulog.Info(LoadResources.LoadPack.Translate("Mise à jour terminée"));
                return SUlogInfo.GetUlogInfo(ulog);
            }
        }

        /// <summary>
        /// Builds a reception from the ent…bar header NoEntBar. It sets stores, flag type, PA
        /// coefficient, supplier, label, header date and collection, then flags the reception
        /// CodeInter. No_Fournisseur is used only for order-like flags and for some of the logs,
        /// and the calls in MAJBar leave it out.
        /// </summary>
        static private MetierEntrer addenteteMAJBar(string Type, ContexteMetier ContexteMetier, Int64 NoEntBar, Int64? No_Fournisseur = null)
        {
            string fileblock = Type;
            List<long> allmag = null;
            StringBuilder query = new StringBuilder();
            query.Append("SELECT e.date AS e_date, e.no_magasin AS e_no_magasin, e.no_collection AS e_no_collection, ");
            query.Append("e.libelle AS e_libelle, e.flag AS e_flag, ");

            switch (Type)
            {
                case "reccde":
                    query.Append("e.coef_pa AS e_coef_pa  ");
                    fileblock = "rec"; // pour avoir le type else etnbar
                    break;
                case "rec":
                    query.Append("e.coef_pa AS e_coef_pa  ");
                    break;
                case "mvt":
                    query.Append("1 AS e_coef_pa  "); // pour le mvt pas de coef puisque c'est du direct packing
                    break;
                case "prix":
                    // Non-quarantined stores are loaded only for price files. A price header
                    // without a store is applied to all of them.
                    allmag = ContexteMetier.SqlQueryListInt64("SELECT no_magasin FROM magasin WHERE quarantaine = 0");
                    query.Append("1 AS e_coef_pa ");
                    break;
            }

            query.AppendFormat("FROM ent{0}bar AS e LEFT JOIN magasin AS m ON (e.no_magasin = m.no_magasin) ", fileblock);
            query.AppendFormat("WHERE e.no_ent{0}bar = {1}", fileblock, NoEntBar);

            MetierEntrer metierrec = CreateReception(ContexteMetier);
            // If no header row matches, the reception comes back with only what CreateReception
            // set.
            ContexteMetier.SQLReader(query.ToString(), data =>
            {
                string lib = data.DataReader.GetString(data.DataReader.GetOrdinal("e_libelle"));
                metierrec.SetAllLibelle(lib);
                Int32 flag_entrecbar = data.DataReader.GetInt32(data.DataReader.GetOrdinal("e_flag"));

                switch (Type)
                {
                    case "reccde":
                        metierrec.AddEntete(data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_magasin")));
                        metierrec.SetAllFlagType(TypeMvt.EnRecCde); //11
                        metierrec.SetAllCoefPa(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("e_coef_pa")));
                        if (No_Fournisseur != null)
                            ContexteMetier.Logs.Info(LoadResources.LoadPack.StringFormat("Mise à jour du fichier «{0}»...", lib));
                        break;
                    case "rec":
                        metierrec.AddEntete(data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_magasin")));
                        // A "rec" header flagged EnFournisseur becomes an EnMvt movement with
                        // coefficient 1 and no supplier. Any other flag gives an EnRecCde
                        // reception with the header coefficient and the given supplier.
                        if (flag_entrecbar == (int)OpRec.EnFournisseur)
                        {
                            metierrec.SetAllFlagType(TypeMvt.EnMvt); //259
                            metierrec.SetAllCoefPa(decimal.One);
                            metierrec.SetAllNoFournisseur(null);
                            ContexteMetier.Logs.Info(LoadResources.LoadPack.StringFormat("Mise à jour du fichier «{0}»...", lib));
                        }
                        else
                        {
                            metierrec.SetAllFlagType(TypeMvt.EnRecCde); //11
                            metierrec.SetAllCoefPa(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("e_coef_pa")));
                            metierrec.SetAllNoFournisseur(No_Fournisseur);
                            if (No_Fournisseur != null)
                                ContexteMetier.Logs.Info(LoadResources.LoadPack.StringFormat("Mise à jour du fichier «{0}»...", lib));
                        }
                        break;
                    case "mvt":

                        metierrec.AddEntete(data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_magasin")));

                        // In a "mvt" header, every flag other than EnSortie is treated as a
                        // return, with coefficient 1 and no supplier.
                        if (flag_entrecbar != (int)OpMvt.EnSortie) //RET
                        {
                            metierrec.SetAllFlagType(TypeMvt.EnRetour); //130
                            metierrec.SetAllCoefPa(decimal.One);
                            metierrec.SetAllNoFournisseur(null);
                            ContexteMetier.Logs.Info(LoadResources.LoadPack.StringFormat("Mise à jour du fichier «{0}»...", lib));
                        }
                        else //SOR
                        {
                            metierrec.SetAllFlagType(TypeMvt.EnSortie); //134
                            metierrec.SetAllCoefPa(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("e_coef_pa")));
                            metierrec.SetAllNoFournisseur(No_Fournisseur);
                            if (No_Fournisseur != null)
                                ContexteMetier.Logs.Info(LoadResources.LoadPack.StringFormat("Mise à jour du fichier «{0}»...", lib));
                        }
                        break;
                    case "prix":

                        //Si pas de magasin, on met à jour tous les magasins
                        Int64? noMag = null;
                        // A price header with a store opens one header for it. One without a store
                        // opens one header per loaded store: for example, non-quarantined stores
                        // 1, 2 and 3 give three headers.
                        if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("e_no_magasin")))
                            noMag = data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_magasin"));

                        if (noMag != null)
                            metierrec.AddEntete((long)noMag);
                        else
                        {
                            foreach (long no_mag in allmag)
                                metierrec.AddEntete(no_mag);
                        }

                        metierrec.SetAllFlagType(TypeMvt.EnPrixAchat); //256
                        metierrec.SetAllCoefPa(decimal.One);
                        metierrec.SetAllNoFournisseur(null);

                        ContexteMetier.Logs.Info(LoadResources.LoadPack.StringFormat("Mise à jour du fichier «{0}»...", lib));
                        break;
                }

                // The header date must be non-null, because GetDateTime reads it directly.
                metierrec.SetAllDateEnt(data.DataReader.GetDateTime(data.DataReader.GetOrdinal("e_date")));

                if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("e_no_collection")))
                {
                    // A header without a collection falls back to the CollectionDefaut user
                    // parameter, which must then be numeric for Convert.ToInt64. An empty
                    // parameter gives 16384.
                    if (ContexteMetier.UserParams.LocalComportement.CollectionDefaut == "")
                        metierrec.SetAllNoCollection(16384); //collection par défaut
                    else
                        metierrec.SetAllNoCollection(Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.CollectionDefaut));
                }
                else
                    metierrec.SetAllNoCollection(data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_collection")));

                metierrec.SetAllNoDoubleMonnaie(null);

                // CodeInter is the flag the reception carries while lines are added. MAJBar
                // switches it to TabInter before the final save.
                metierrec.SetAllFlagMaj(OpMaj.CodeInter);
            });

            return metierrec;
        }

		#region Propriétés
		/// <summary>
		/// These properties give the table and column names for the entry type: Cde gives the cde
		/// tables and qt_cde, and every other value gives the mvt tables and qt_liv. MAJBar appends
		/// "bar" to DetTable and prefixes "no_" to DetTable and EntTable when it writes detail
		/// quantities.
		/// </summary>
		private string EntTable { get { 
			if( _TypeEntrer !=TypeEntrer.Cde )
				return "entmvt";
			return "entcde";} }
		private string LigTable { get {
			if( _TypeEntrer !=TypeEntrer.Cde )
				return "ligmvt";
			return "ligcde";} }
		private string DetTable { get {
			if( _TypeEntrer !=TypeEntrer.Cde )
				return "detmvt";
			return "detcde";} }
		private string QteTable { get {
			if( _TypeEntrer !=TypeEntrer.Cde )
				return "qt_liv";
			return "qt_cde";} }
		private string TypeText { get {	
			if ( _TypeEntrer != TypeEntrer.Cde )
				return "mvt";
			return "cde";} }
		private TypeEntrer TEntrer { get { return _TypeEntrer; } }
		#endregion
	}

    #endregion

}
