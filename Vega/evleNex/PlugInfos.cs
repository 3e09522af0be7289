/*
 * Registers a plugin with machine-level counter settings and two scheduled tasks, and defines the
 * XML-serializable argument classes for those tasks. The import task gathers files whose names
 * start with "dx" from an FTP server or a local folder into a fresh temp folder and decompresses
 * them. It skips any file whose MD5 and size are already in the filecontrol table. It parses the
 * rest as fixed-width records grouped by tag, then applies each tag's quantities to the single
 * matching transfer movement. ControleDuFichier must run on a file before AddControlFile, because
 * it leaves that file's hash in the shared MD5 field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IOLicence;
using logger;
using NetworkLayer.Utilitaires;
using PlugIns;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.IOPlus;
using TemplateObjet.ParamsControl;
using norteRo.Metier.Mouvement;
using ralrifen_Referencier.Utilitaire;
using ralrifen_Systeme.Utilitaire;
using LoadResources;

namespace evleNex
{
    /// <summary>
    /// Arguments of the import task, stored as XML through SerializableXml; URL.Host decides
    /// whether files come from FTP or from the local folder in URL.Path.
    /// </summary>
    public class CronArgsRalvemexImport : SerializableXml<CronArgsRalvemexImport>
    {
        public VNWURL URL = new VNWURL();
        public string EmailAddress = "";
        public string EmailSubject = "";
    }

    /// <summary>
    /// Arguments of the export task, persisted as XML; its public fields are the saved settings,
    /// with NJour defaulting to 5.
    /// </summary>
    public class CronArgsRalvemex : SerializableXml<CronArgsRalvemex>
    {
        public bool ExportArticle = false;
        public bool ExportCde = false;
        public bool ExportTranfert = false;
        public bool ExportCdeClient = false;
        public bool Compression = false;
        public VNWURL URL = new VNWURL();
        public string CodeSociete = "";
        public string No_Magasin = "";
        public string No_Si_Site = "";
        public int NJour = 5;
        public List<CodeTransPort> CodeTransPorts = new List<CodeTransPort>();
        public string EmailAddress = "";
        public string EmailSubject = "";
        public string CodeTransport = "ZIEGLER";

        /// <summary>
        /// Maps a transport code to a carrier number.
        /// </summary>
        public class CodeTransPort
        {
            public string Code = "";
            public string No_Transporteur = "";
        }
    }

    public class PlugInfos : Plugin
    {
        /// <summary>
        /// Calls the base first so inherited parameters stay registered, then adds the "Ralvemex"
        /// category and its parameters, all stored per machine.
        /// </summary>
        public override void SetParamsList(ParamsSet Params)
        {
            base.SetParamsList(Params);

            Params.AddCategory(new ParamCategory("OptionsGenerales", "Ralvemex", LoadPack.Translate("Option PL-P8-02122-0232"), ""));
            // Three integer counters, each starting at 1, follow; the text parameter after them
            // defaults to "16384".
            Params.AddParam(new Param("Ralvemex", "ralvemexcptarticle", LoadPack.Translate("Compteur de fichier article"), ParamType.Int, 1, ParamLocation.Machine, LoadPack.Translate("")));
            Params.AddParam(new Param("Ralvemex", "ralvemexcptcde", LoadPack.Translate("Compteur de fichier commande"), ParamType.Int, 1, ParamLocation.Machine, LoadPack.Translate("")));
            Params.AddParam(new Param("Ralvemex", "ralvemexcpttra", LoadPack.Translate("Compteur de fichier transfert"), ParamType.Int, 1, ParamLocation.Machine, LoadPack.Translate("")));
            Params.AddParam(new Param("Ralvemex", "ralvemexcarte", LoadPack.Translate("Carte privilège"), ParamType.Text, "16384", ParamLocation.Machine, LoadPack.Translate("")));
        }

        protected override string GetName()
        {
            return "ralrifen-Ralvemex";
        }

        protected override string GetSpecificsNeed()
        {
            return "Ralvemex";
        }

        protected override PluginEntry[] GetEntries()
        {
            // The type-name strings are assembly-qualified names of the argument classes, so they
            // must match the evleNex namespace and the Vega assembly or the arguments cannot be
            // resolved. Each rights array holds one value: the four flags ORed together.
            return new PluginEntry[] {    new PluginCronTache(LoadPack.Translate("PL-P8-02122-0232 exportation SED"),
                                                             typeof(TacheRalvemex),
                                                             "evleNex.CronArgsRalvemex, Vega",
                                                             LoadPack.Translate("Import - Export/PL-P8-02122-0232"),
                                                              new CSTRights[] { CSTRights.Modifier |
                                                                                CSTRights.Supprimer |
                                                                                CSTRights.Visualisation |
                                                                                CSTRights.PasAcces }),
                                          new PluginCronTache(LoadPack.Translate("PL-P8-02122-0232 mise à jour de transfert"),
                                                              typeof(TacheRalvemexImport),
                                                              "evleNex.CronArgsRalvemexImport, Vega",
                                                              LoadPack.Translate("Import - Export/PL-P8-02122-0232"),
                                                              new CSTRights[] { CSTRights.Modifier |
                                                                                CSTRights.Supprimer |
                                                                                CSTRights.Visualisation |
                                                                                CSTRights.PasAcces })
                                        };
        }
    }

    public class TacheRalvemexImport : CronTacheWithArgs<CronArgsRalvemexImport>
    {
        /// <summary>
        /// Hash of the file last checked by ControleDuFichier; AddControlFile reads it, so the two
        /// must be called on the same file in that order.
        /// </summary>
        protected string MD5 = "";

        /// <summary>
        /// Errors inside one file are caught and collected so the other files still run; errors
        /// outside that loop, such as FTP, folder or decompression failures, end the whole run.
        /// Either way OutArgs.IsError is set and the log link is appended in the finally block.
        /// </summary>
        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;
            using (ctx.UseLog("Importation"))
            {
                _ULog = ctx.Logs;
                _ULog.Info("Importation de sed");

                try
                {
                    // Used as a set of file names for de-duplication; the values are always empty
                    // strings.
                    Dictionary<string, string> candidateFiles = new Dictionary<string,string>();

                    // The temp folder is deleted and recreated on each run, so files from an
                    // earlier run are never picked up again.
                    string tempRecomposition = ctx.Daemon.Config.TmpPath + @"ImportSed";
                    if (System.IO.Directory.Exists(tempRecomposition))
                    {
                        IOPlus.DeleteDossier(tempRecomposition);
                    }
                    System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(tempRecomposition);

                    if (_Configuration.URL.Host != "")
                    {
                        // The FTP connection is closed in the finally block even when a download
                        // throws.
                        FtpClient FClient = new FtpClient(ctx.Daemon.Config.Proxy);
                        FClient.URL = _Configuration.URL;
                        FClient.Login(ctx.ProgressTraitment);
                        try
                        {
                            foreach (string filename in FClient.GetFileList(ctx.ProgressTraitment))
                            {
                                // A name is downloaded only if it starts with "dx" and its target
                                // path stays inside the temp folder, so a listed name such as
                                // "../x" that resolves elsewhere is skipped.
                                if (!candidateFiles.ContainsKey(filename) && _ControleMapp(filename)
                                    && _EstDansDossier(tempRecomposition, tempRecomposition + System.IO.Path.DirectorySeparatorChar + filename))
                                {
                                    candidateFiles.Add(filename, "");
                                    try
                                    {
                                        FClient.Download(ctx.ProgressTraitment, filename, tempRecomposition + System.IO.Path.DirectorySeparatorChar + filename);
                                    }
                                    catch (Exception e)
                                    {
                                        // Wraps the failure with the local path, so the outer
                                        // catch reports which file broke the run.
                                        throw new Exception("Erreur sur le fichier " + tempRecomposition + System.IO.Path.DirectorySeparatorChar + filename, e);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            FClient.Close();
                        }
                    }
                    else
                    {
                        // Normalizes separators and drops a trailing one; only files at the top
                        // level of the folder are listed, and existing copies in the temp folder
                        // are overwritten.
                        _Configuration.URL.Path = _Configuration.URL.Path.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar).TrimEnd(System.IO.Path.DirectorySeparatorChar);

                        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(_Configuration.URL.Path);
                        System.IO.FileInfo[] listoffile = dir.GetFiles();

                        foreach (System.IO.FileInfo file in listoffile)
                        {
                            if (!candidateFiles.ContainsKey(file.Name) && _ControleMapp(file.Name))
                            {
                                candidateFiles.Add(file.Name, "");
                                file.CopyTo(tempRecomposition + System.IO.Path.DirectorySeparatorChar + file.Name, true);
                            }
                        }
                    }

                    // After decompression the candidate set is rebuilt from every non-directory
                    // entry in the temp folder, so files produced by the extraction are processed
                    // too.
                    Extracteur.DecompressionLocal(tempRecomposition, candidateFiles, null);
                    candidateFiles.Clear();
                    foreach (System.IO.FileSystemInfo sinfo in di.GetFileSystemInfos())
                    {
                        if ((sinfo.Attributes & System.IO.FileAttributes.Directory) != System.IO.FileAttributes.Directory)
                        {
                            candidateFiles.Add(sinfo.Name, "");
                        }
                    }

                    _ULog.Info(LoadPack.Translate("Mise à jour du fichier transfert"));

                    foreach (string filein in candidateFiles.Keys)
                    {
                        // True means the filecontrol table already has this file's MD5 and size,
                        // so the file is skipped. This call also sets MD5 for the AddControlFile
                        // call below.
                        if (ControleDuFichier(ctx.ProgressTraitment, tempRecomposition + System.IO.Path.DirectorySeparatorChar + filein, ctx.SqlConnection))
                        {
                            _ULog.Info(LoadPack.StringFormat("Le fichier \"{0}\" a déjà été traité. Il est donc ignoré", (new System.IO.FileInfo(filein)).Name.ToUpper()));
                        }
                        else
                        {
                            ctx.Logs.NF525.Audit140_ImportationDonnees(LoadPack.StringFormat("Importation d'un transfert SED du fichier : {0}", filein), null);
                            using (System.IO.StreamReader sr = new System.IO.StreamReader(tempRecomposition + System.IO.Path.DirectorySeparatorChar + filein))
                            {
                                try
                                {
                                    _ULog.Info(LoadPack.StringFormat("Mise à jour du fichier : {0}", filein));
                                    int Nb_Ligne = 0;
                                    Dictionary<string, CodeTag> ListeCodeQte = new Dictionary<string, CodeTag>();
                                    while (!sr.EndOfStream)
                                    {
                                        string Lig = sr.ReadLine();
                                        // Counted before the length test, so blank lines still
                                        // count toward the total that the trailer line checks.
                                        Nb_Ligne++;
                                        if (Lig.Length > 0)
                                        {
                                            // Header record: the tag is in columns 8 to 27 and the
                                            // date in columns 54 to 61, hence the minimum length
                                            // of 62.
                                            if (Lig.Substring(0, 3).ToLower() == "eoe")
                                            {
                                                if (Lig.Length < 62)
                                                    throw new UEG_Exception((UInt32)NetworkLayer.Erreurs.UserErreurs.L_FORMAT,
                                                                            LoadPack.StringFormat("Erreur de format sur la ligne {0}", Lig));

                                                string Tag = Lig.Substring(8, 20).ToLower().Trim();
                                                string Date = Lig.Substring(54, 8).ToLower().Trim();
                                                // A tag's date is set only if this header comes
                                                // before any detail line for that tag; otherwise the
                                                // detail line has already created the entry with
                                                // Date left at MinValue.
                                                if (!ListeCodeQte.ContainsKey(Tag))
                                                {
                                                    CodeTag mCode = new CodeTag();
                                                    mCode.Tag = Tag;
                                                    // The date field is read as four digits of year, two
                                                    // of month, then two of day.
                                                    mCode.Date = new DateTime(Convert.ToInt32(Date.Substring(0, 4)),
                                                                              Convert.ToInt32(Date.Substring(4, 2)),
                                                                              Convert.ToInt32(Date.Substring(6, 2)));
                                                    ListeCodeQte.Add(Tag, mCode);
                                                }
                                            }
                                            else if (Lig.Substring(0, 3).ToLower() == "eol")
                                            {
                                                // Detail record: tag in columns 8 to 27, code in 35
                                                // to 50, quantity in 51 to 59, hence the minimum
                                                // length of 60. Each detail line adds one code and
                                                // quantity to its tag's list.
                                                if (Lig.Length < 60)
                                                    throw new UEG_Exception((UInt32)NetworkLayer.Erreurs.UserErreurs.L_FORMAT,
                                                                            LoadPack.StringFormat("Erreur de format sur la ligne {0}", Lig));

                                                string Tag = Lig.Substring(8, 20).ToLower().Trim();
                                                string Code = Lig.Substring(35, 16).ToLower().Trim();
                                                int Qte = Convert.ToInt32(Lig.Substring(51, 9).ToLower().Trim());
                                                if (!ListeCodeQte.ContainsKey(Tag))
                                                {
                                                    CodeTag mCode = new CodeTag();
                                                    mCode.Tag = Tag;
                                                    ListeCodeQte.Add(Tag, mCode);
                                                }
                                                ListeCodeQte[Tag].DicCode.Add(new MetierMvt.CodeQte(Code, Qte));
                                            }
                                            else if (Lig.Substring(0, 1).ToLower() == "f")
                                            {
                                                // Trailer record: columns 1 to 9 hold the expected
                                                // line count, including the trailer itself. For
                                                // example, a header, three detail lines and the
                                                // trailer give Nb_Ligne 5, so the trailer must say
                                                // 5. Reading stops there, and any other count fails
                                                // the file.
                                                int NbLigSed = Convert.ToInt32(Lig.Substring(1, 9).ToLower().Trim());
                                                if (Nb_Ligne == NbLigSed)
                                                    break;
                                                else
                                                    throw new UEG_Exception((UInt32)NetworkLayer.Erreurs.UserErreurs.L_FORMAT,
                                                                            LoadPack.StringFormat("Erreur sur le nombre de ligne du fichier", Lig));
                                            }
                                        }
                                    }
                                    // Each tag is applied on its own, so a missing tag or a tag
                                    // that matches zero or several transfers is logged and
                                    // skipped, and the other tags in the file still go through.
                                    foreach(CodeTag CTag in ListeCodeQte.Values)
                                    {
                                        // A null result is reported as a tag that either does not
                                        // exist or is not unique.
                                        MetierMvt mvtTag = MetierMvt.LoadFromMetierMvtTag(ctx, CTag.Tag);
                                        if (mvtTag == null)
                                        {
                                            _ULog.Error(LoadPack.StringFormat("Le Tag : {0} n'existe pas ou et n'est pas unique", CTag.Tag));
                                        }
                                        else
                                        {
                                            List<long> Lstmvt = mvtTag.GetMvtMagasinsNoMvtMagasins(MetierMvt.TypeRealMvt.Transfert);
                                            if (Lstmvt.Count == 0)
                                            {
                                                _ULog.Error(LoadPack.StringFormat("Impossible de trouver le transfert correspondant au Tag : {0}", CTag.Tag));
                                                continue;
                                            }
                                            else if(Lstmvt.Count > 1)
                                            {
                                                _ULog.Error(LoadPack.StringFormat("Trop de transfert avec le même Tag : {0}", CTag.Tag));
                                                continue;
                                            }
                                            // The control instructions built from the current MD5
                                            // and file size go with the update, tying this file's
                                            // fingerprint to the transfer.
                                            MetierMvt.MiseTransfertBarre(ctx, CTag.DicCode, Lstmvt[0], ref _ULog, DateTime.Now, true, MetierMvt.TypeUniversalMvt.VenteNSecondMagasin, "", 1, AddControlFile(tempRecomposition + System.IO.Path.DirectorySeparatorChar + filein));
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Records the file name with the full exception, so the file's
                                    // failure is reported without stopping the other files.
                                    ListeErreur.Add(filein + " " + ex.ToString());
                                }
                                finally
                                {
                                    sr.Close();
                                }
                            }
                        }
                    }

                    // Per-file errors are joined one per line into the task message and mark the
                    // run as failed.
                    if (ListeErreur.Count > 0)
                    {
                        StringBuilder Msgs = new StringBuilder();
                        foreach (string Msg in ListeErreur)
                        {
                            Msgs.AppendLine(Msg);
                        }
                        OutArgs.Message = Msgs.ToString();
                        OutArgs.IsError = true;
                    }
                }
                catch (Exception ex)
                {
                    OutArgs.IsError = true;
                    OutArgs.Message = ex.ToString();
                }
                finally
                {
                    _ULog.Info("Fin du traitement");
                    // Runs on success and on failure, so the log link is always added to the
                    // message.
                    OutArgs.Message += "\n" + SUlogInfo.GetLien(_ULog);
                }
            }
        }

        /// <summary>
        /// The separator added after the base stops a sibling folder from passing. For example,
        /// with base "ImportSed\", a path under "ImportSed2" does not match. Both paths are fully
        /// resolved, so ".." parts are removed before the case-insensitive comparison.
        /// </summary>
        private static bool _EstDansDossier(string dossier, string chemin)
        {
            string baseComplete = System.IO.Path.GetFullPath(dossier).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            string cheminComplet = System.IO.Path.GetFullPath(chemin);
            return cheminComplet.StartsWith(baseComplete, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Math.Min keeps names shorter than two characters from throwing. For example, "DX001.zip"
        /// passes, while "d" and an empty name fail.
        /// </summary>
        private bool _ControleMapp(string fichier)
        {
            if (fichier.Substring(0, Math.Min(2, fichier.Length)).ToLower() == "dx")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Groups everything read for one tag: the header date and the list of code and quantity
        /// pairs from the detail lines.
        /// </summary>
        private class CodeTag
        {
            public string Tag = "";
            public DateTime Date = DateTime.MinValue;
            public List<MetierMvt.CodeQte> DicCode = new List<MetierMvt.CodeQte>();
        }

        private class DonneTraMaj
        {
            /// <summary>
            /// Once a store number differs from its initial "0", a different value throws, so a
            /// record can only hold one source and one destination. For example, "0" to "12" is
            /// allowed and "12" to "12" is allowed, but "12" to "15" throws.
            /// </summary>
            public string No_MagasinC
            {
                get
                {
                    return _No_MagasinC;
                }
                set
                {
                    if (_No_MagasinC != "0" && _No_MagasinC != value)
                    {
                        throw new UEG_Exception((uint)NetworkLayer.Erreurs.UserErreurs.L_FORMAT,
                                                LoadPack.Translate("les transferts à sens multiple ne sont pas pris en charge par le programme"));
                    }
                    _No_MagasinC = value;
                }
            }
            public string No_MagasinD
            {
                get
                {
                    return _No_MagasinD;
                }
                set
                {
                    if (_No_MagasinD != "0" && _No_MagasinD != value)
                    {
                        throw new UEG_Exception((uint)NetworkLayer.Erreurs.UserErreurs.L_FORMAT,
                                                LoadPack.Translate("les transferts à sens multiple ne sont pas pris en charge par le programme"));
                    }
                    _No_MagasinD = value;
                }
            }
            public string Code_Modele = "";
            public string Niveau1 = "";
            public string Niveau2 = "";
            public string Niveau3 = "";
            public string Niveau4 = "";
            public string Taille = "";
            public string Code = "";
            /// <summary>
            /// "0" is the initial value, which the setters treat as not yet assigned.
            /// </summary>
            public string _No_MagasinC = "0";
            public string _No_MagasinD = "0";
            public string No_CritMod = "";
            public string No_Libtaille = "";
            public List<LigQte> QteSaisies = new List<LigQte>();
            public List<LigQte> QteTransferts = new List<LigQte>();
        }

        private class LigQte
        {
            public int QteDemander = 0;
            public string No_Detail = "";
            public int QteAjour = 0;
            public long Code_Ent = 0;
            public string No_Collection = "";

            /// <summary>
            /// The shorter constructor leaves Code_Ent at 0 and No_Collection empty; the longer one
            /// chains to it and then sets both.
            /// </summary>
            public LigQte(int QteDemander, string No_Detail, int QteAjour)
            {
                this.QteDemander = QteDemander;
                this.No_Detail = No_Detail;
                this.QteAjour = QteAjour;
            }
            public LigQte(int QteDemander, string No_Detail, int QteAjour, long Code_Ent, string No_Collection)
                : this(QteDemander, No_Detail, QteAjour)
            {
                this.Code_Ent = Code_Ent;
                this.No_Collection = No_Collection;
            }
        }

        private class MiseTra
        {
            public long Code_Ent = 0;
            public DateTime Date = DateTime.MinValue;
            public string No_Collection = "";
            public string Libelle = "";
            public string No_EntTra= "";
        }

        /// <summary>
        /// Per-file error messages collected by Run and turned into the task message at the end.
        /// </summary>
        private List<string> ListeErreur = new List<string>();
        /// <summary>
        /// Set at the start of Run from the context logs and passed by reference to the transfer
        /// update.
        /// </summary>
        logger.ULog _ULog;
        /// <summary>
        /// Builds one instruction for the filecontrol table from the shared MD5, the file's size
        /// and type 0. These are the same three columns ControleDuFichier queries, so a recorded
        /// file is skipped on later runs.
        /// </summary>
        protected RepGestionBase.Replication.Instructions AddControlFile(string fileName)
        {
            RepGestionBase.Replication.Instructions oControlInstructions = new RepGestionBase.Replication.Instructions();

            System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
            InstInsToUpdate instControl = new InstInsToUpdate("filecontrol", new RepGestionBase.Replication.Field[]{
                                                                   new RepGestionBase.Replication.Field("md5", MD5),
                                                                   new RepGestionBase.Replication.Field("size", fi.Length),
                                                                   new RepGestionBase.Replication.Field("type", 0)});
            oControlInstructions.Add(instControl);
            return oControlInstructions;
        }

        /// <summary>
        /// Cuts the value to the field's declared size. For example, "ABCDEF" with size 4 gives
        /// "ABCD", and "AB" stays "AB".
        /// </summary>
        protected string ALaBonneTaille(string Donnee, RepCommon.DescriptionChamp DChamp)
        {
            return Donnee.Substring(0, Math.Min(Convert.ToInt32(DChamp.Taille), Donnee.Length));
        }

        /// <summary>
        /// Returns true when at least one filecontrol row matches the file's MD5, its size and type
        /// 0. It also stores the hash in MD5 as a side effect.
        /// </summary>
        public bool ControleDuFichier(ProgressTraitment Source, string fileName, System.Data.IDbConnection SqlConnection)
        {
            MD5 = Md5Hash.HexaHash(Md5Hash.Hash(fileName));
            System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
            SQLDirectReader Rdr = new SQLDirectReader(SqlConnection, 
                string.Format("SELECT Count(*) FROM filecontrol WHERE md5 = '{0}' AND size = '{1}' AND type = '{2}'",
                              MD5, fi.Length, 0));
            // Keeps only the first column of the first row. If the query returns no row,
            // ContextReturnData stays null.
            Rdr.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                Reader.ContextReturnData = null;
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    Reader.ContextReturnData = SqlDataResult.DataReader.GetInt32(0);
                    return;
                }
            });
            Rdr.Execute(Source);
            // A null result means the count query gave nothing back, and this is raised as a
            // server error rather than treated as a new file.
            if (Rdr.ContextReturnData == null)
            {
                throw new UEG_Exception((uint)NetworkLayer.Erreurs.UserErreurs.L_SERVEUR);
            }
            else
            {
                return (int)Rdr.ContextReturnData >= 1;
            }
        }
    }
}
