/*
 * Static factories that each build one InstructionUpdate for a named table from a fixed list of
 * column fields plus a row id. A few of them also attach child instructions or set a flag on the
 * result. Most take the row id as their last parameter, but Filtre and ClaviersTactile take it
 * first and EntPrixBar takes it second to last. Lowercasing and formatting are decided per column
 * and per method: most dates and every decimal go through StringSQL formatters, while CommentUser
 * passes its date unformatted.
 */
using System;
using System.Collections.Generic;
using RepGestionBase.Replication;
using RepCommon;
using Parametre;

namespace GestionBase
{
    public class Update
    {
        /// <summary>
        /// Writes url, port and extraconf for one rep_replicateur row. Port is converted to its
        /// decimal string. DNRAM is set on the result, which no other factory in this class does.
        /// </summary>
        public static InstructionUpdate TokenExtraConfig(string Xml, string Host, int Port, string no_replicateur)
        {
            InstructionUpdate Instruction = new InstructionUpdate("rep_replicateur", new Field[] { new Field("url", Host),
                                                                                new Field("port", Convert.ToString(Port)),
                                                                                new Field("extraconf", Xml),                                                                                
                                                                                 },
                                                                                 no_replicateur);
            Instruction.DNRAM = true;
            return Instruction;
        }
        #region Alerte
        /// <summary>
        /// The date goes through StringSQL.FormatSQLDateTime, while nb_jours and type_alerte are
        /// passed as ints and the text columns are kept as given.
        /// </summary>
        public static InstructionUpdate Alerte(string libelle, DateTime date, string filtre,int nbjours,int type_alerte,
            string valeur,
             string no_alerte)
        {
            InstructionUpdate Instruction = new InstructionUpdate("alerte",
                                            new Field[] { 
                                                        new Field("libelle", libelle), 
                                                        new Field("date", StringSQL.FormatSQLDateTime(date)),
                                                        new Field("filtre", filtre),
                                                        new Field("nb_jours", nbjours),
                                                        new Field("type_alerte", type_alerte),
                                                        new Field("valeur", valeur)
                                                        },
                                                        no_alerte);
            return Instruction;
        }
        #endregion
        #region SI
        /// <summary>
        /// date_rating receives the DateTime unformatted, unlike the formatter used in Alerte. The
        /// note is written as a string, and published becomes 1 for true and 0 for false through
        /// Convert.ToInt32.
        /// </summary>
        public static InstructionUpdate CommentUser(string no_si_site, string no_modele, string no_membre,
            DateTime date, int note, string libelle, string avis, bool published, string no_si_userrating)
        {
            InstructionUpdate Instruction = new InstructionUpdate("si_userrating",
                                              new Field[] { 
                                                        new Field("no_si_site", no_si_site), 
                                                        new Field("no_modele", no_modele), 
                                                        new Field("no_membre", no_membre),
                                                        new Field("date_rating", date),
                                                        new Field("rate", Convert.ToString(note)),
                                                        new Field("libelle", libelle),
                                                        new Field("avis", avis),
                                                        new Field("published", Convert.ToInt32(published)),
                                                        },
                                                       no_si_userrating);
            return Instruction;
        }

        #endregion
        #region ListeDiffusion
        /// <summary>
        /// no_profil is not a parameter: it is read from CurrentUser.Params.No_Profil at call time,
        /// so the list is tied to the current user's profile. libelle and Destinataires are
        /// lowercased, so a null for either throws NullReferenceException.
        /// </summary>
        public static InstructionUpdate ListeDiffusion(string libelle, string Destinataires, bool Shared, string no_listediffusion)
        {
            InstructionUpdate Instruction = new InstructionUpdate("listediffusion",
                                              new Field[] { 
                                                        new Field("libelle", libelle.ToLower()), 
                                                        new Field("shared", Shared), 
                                                        new Field("no_profil", CurrentUser.Params.No_Profil),
                                                        new Field("destinataires", Destinataires.ToLower()),
                                                        },
                                                       no_listediffusion);
            return Instruction;
        }
        #endregion
        #region SiteInternet
        /// <summary>
        /// Some parameter and column names differ: stock_dif fills stock_differe,
        /// NbDaysForNewProducts fills newproducts_days, paymentArgs fills payment_config and
        /// paramsArgs fills params. None of the text values are lowercased here.
        /// </summary>
        public static InstructionUpdate SiteInternet(string no_vendeur, int flags, int caisse, string no_profil, string no_magasin, string no_typecarte,
        string no_si_template, string lang_iso, string libelle, string contact_mail, string title, string description, string keywords, string main_domain_name,
        int stock_dif, int closed, int stock_method, string mails_template, string no_sequencephoto, int NbDaysForNewProducts, string paymentArgs, string paramsArgs,
        string idKey,
        string no_si_site)
        {
            Fields champs = new Fields()
                        {
                        new Field("no_vendeur", no_vendeur),
                        new Field("flags", flags),
                        new Field("caisse", caisse),
                        new Field("no_profil", no_profil),
                        new Field("no_magasin", no_magasin),
                        new Field("no_si_template", no_si_template),
                        new Field("lang_iso", lang_iso),
                        new Field("libelle", libelle),
                        new Field("title", title),
                        new Field("description", description),
                        new Field("keywords", keywords),
                        new Field("main_domain_name", main_domain_name),
                        new Field("stock_differe", stock_dif),
                        new Field("closed", closed),
                        new Field("no_typecarte", no_typecarte),
                        new Field("stock_method", stock_method),
                        new Field("no_sequencephoto", no_sequencephoto),
                        new Field("newproducts_days", NbDaysForNewProducts),

                        new Field("mails_template",mails_template),
                        new Field("contact_mail", contact_mail),
                        new Field("payment_config", paymentArgs),
                        new Field("params", paramsArgs),
                        };
            // auth_id is added only for a non-null, non-empty idKey. Otherwise the column is left
            // out of the field list rather than written blank.
            if(idKey != null && idKey != "")
                champs.Add(new Field("auth_id", idKey));
            InstructionUpdate Instruction = new InstructionUpdate("si_site", champs, no_si_site);
            return Instruction;
        }
        #endregion
        #region Template
        /// <summary>
        /// domain_name and path are lowercased while libelle is kept as given, so a null domain or
        /// path throws NullReferenceException.
        /// </summary>
        public static InstructionUpdate Template(string libelle, string domain, string path, string no_si_template)
        {
            InstructionUpdate Instruction = new InstructionUpdate("si_template",
                                            new Field[] { 
                                                        new Field("libelle", libelle), 
                                                        new Field("domain_name", domain.ToLower()),
                                                        new Field("path", path.ToLower()),
                                                        },
                                                        no_si_template);
            return Instruction;
        }
        #endregion


        #region Filtre
        /// <summary>
        /// The row id comes first here. xml_def is built as a RefXMLField, whereas the other
        /// columns are plain Field instances.
        /// </summary>
        public static InstructionUpdate Filtre(string no_Filtre, string no_profil, string nom, string XMLFilters, string CT)
        {
            InstructionUpdate Instruction = new InstructionUpdate("mr_filtre",
                                              new Field[] { 
                                                        new Field("no_profil", no_profil),
                                                        new Field("nom", nom),
                                                        new RefXMLField("xml_def", XMLFilters), 
                                                        new Field("concerned_tables", CT)
                                                        },
                                                       no_Filtre);
            return Instruction;
        }
        #endregion

        #region ClaviersTactile
        /// <summary>
        /// The row id comes first, and the table name is given in mixed case as "ClaviersTactile".
        /// libelle is lowercased and donnees is kept as given.
        /// </summary>
        public static InstructionUpdate ClaviersTactile(string No_ClaviersTactile, string Libelle, string Donnees)
        {
            InstructionUpdate Instruction = new InstructionUpdate("ClaviersTactile",
                                              new Field[] { 
                                                        new Field("libelle", Libelle.ToLower()),
                                                        new Field("donnees", Donnees)
                                                        },
                                                       No_ClaviersTactile);
            return Instruction;
        }


        #endregion

        #region InventaireBar

        /// <summary>
        /// libelle is cut to at most 127 characters and then lowercased. A 200-character label
        /// keeps its first 127 characters, and a 50-character label is unchanged. The date goes
        /// through FormatSQLDate, not FormatSQLDateTime.
        /// </summary>
        public static InstructionUpdate EntInvBar(string Libelle, string No_Invent, string No_Magasin, DateTime Date, string no_EntInvBar)
        {
            InstructionUpdate Instruction = new InstructionUpdate("entinvbar",
                                              new Field[] { 
                                                        new Field("libelle", Libelle.Substring(0, Math.Min(Libelle.Length, 127)).ToLower()),
                                                        new Field("no_invent", No_Invent),
                                                        new Field("no_magasin", No_Magasin),
                                                        new Field("date", StringSQL.FormatSQLDate(Date))
                                                        },
                                                       no_EntInvBar);
            return Instruction;
        }

        /// <summary>
        /// Qte is written to qte_d as its string form and code is lowercased. The header is
        /// referenced through no_entinvbar.
        /// </summary>
        public static InstructionUpdate InvCode(string Code, int Qte, string No_EntInvBar, string No_InvCode)
        {
            InstructionUpdate Instruction = new InstructionUpdate("invcode",
                                              new Field[] { 
                                                        new Field("code", Code.ToLower()),
                                                        new Field("qte_d", Qte.ToString()),
                                                        new Field("no_entinvbar", No_EntInvBar),
                                                        },
                                                       No_InvCode);
            return Instruction;
        }

        #endregion

        #region ReceptionBar

        /// <summary>
        /// flag holds the OpRec value cast to int and written as a string. coef_pa goes through
        /// FormatSQLDecimal, and the date goes through FormatSQLDate.
        /// </summary>
        public static InstructionUpdate EntRecBar(string Libelle, string No_collection, OpRec OpRec, string No_Magasin,
            DateTime Date, decimal Coef_PA, List<string> CdesLiees, string no_EntRecBar)
        {
            InstructionUpdate Instruction = new InstructionUpdate("entrecbar",
                                              new Field[] { 
                                                        new Field("libelle", Libelle.ToLower()),
                                                        new Field("no_collection", No_collection),
                                                        new Field("flag",((int)OpRec).ToString()),
                                                        new Field("no_magasin", No_Magasin),
                                                        new Field("date", StringSQL.FormatSQLDate(Date)),
                                                        new Field("coef_pa", StringSQL.FormatSQLDecimal(Coef_PA)),
                                                        },
                                                       no_EntRecBar);
            // Child instructions are queued in a fixed order: first one InstDeleteLien on
            // lienrecbar for this no_entrecbar, then one InstInsertLienMagic for each order in
            // CdesLiees. Two orders give three children and an empty list gives only the delete. A
            // repeated order is inserted twice, and a null list throws at the foreach.
            Instruction.Instructions.Add(new InstDeleteLien("lienrecbar", no_EntRecBar, "no_entrecbar"));
            foreach (string no_entcde in CdesLiees)
                Instruction.Instructions.Add(new InstInsertLienMagic("lienrecbar", new Field[] { 
                                                       new Field("no_entrecbar",no_EntRecBar) ,
                                                       new Field("no_entcde",no_entcde) ,
                                                            }, false));
                
            return Instruction;
        }

        /// <summary>
        /// pa and pv go through FormatSQLDecimal, qte_d is the string form of Qte and code is
        /// lowercased. The header is referenced through no_entrecbar.
        /// </summary>
        public static InstructionUpdate RecCode(string Code, int Qte, decimal PA, decimal PV, string No_EntRecBar, string No_RecCode)
        {
            InstructionUpdate Instruction = new InstructionUpdate("reccode",
                                              new Field[] { 
                                                        new Field("code", Code.ToLower()),
                                                        new Field("qte_d", Qte.ToString()),
                                                        new Field("pa", StringSQL.FormatSQLDecimal(PA)),
                                                        new Field("pv", StringSQL.FormatSQLDecimal(PV)),
                                                        new Field("no_entrecbar", No_EntRecBar),
                                                        },
                                                       No_RecCode);
            return Instruction;
        }

        #endregion
        
        #region MouvementBar

        /// <summary>
        /// Same shape as EntRecBar but without coef_pa or linked orders. flag is the OpMvt value
        /// cast to int and written as a string.
        /// </summary>
        public static InstructionUpdate EntMvtBar(string Libelle, string No_Collection, OpMvt OpMvt, string No_Magasin, DateTime Date, string no_EntMvtBar)
        {
            InstructionUpdate Instruction = new InstructionUpdate("entmvtbar",
                                              new Field[] { 
                                                        new Field("libelle", Libelle.ToLower()),
                                                        new Field("no_collection", No_Collection),
                                                        new Field("flag",((int)OpMvt).ToString()),
                                                        new Field("no_magasin", No_Magasin),
                                                        new Field("date", StringSQL.FormatSQLDate(Date)),
                                                        },
                                                       no_EntMvtBar);
            return Instruction;
        }

        /// <summary>
        /// Links a scanned code to its movement header through no_entmvtbar. Qte becomes its string
        /// form in qte_d, and code is lowercased.
        /// </summary>
        public static InstructionUpdate MvtCode(string Code, int Qte, string No_EntMvtBar, string No_MvtCode)
        {
            InstructionUpdate Instruction = new InstructionUpdate("mvtcode",
                                              new Field[] { 
                                                        new Field("code", Code.ToLower()),
                                                        new Field("qte_d", Qte.ToString()),
                                                        new Field("no_entmvtbar", No_EntMvtBar),
                                                        },
                                                       No_MvtCode);
            return Instruction;
        }


        #endregion

        #region PrixBar

        /// <summary>
        /// The row id is second to last and NDemarque comes last. ndemarque is passed as an int,
        /// libelle is lowercased and the date goes through FormatSQLDate.
        /// </summary>
        public static InstructionUpdate EntPrixBar(string Libelle, string No_SoldeEntete, string No_Magasin, string No_Collection, DateTime Date, string no_EntPrixBar, int NDemarque)
        {
            InstructionUpdate Instruction = new InstructionUpdate("entprixbar",
                                              new Field[] {
                new Field("libelle", Libelle.ToLower()),new Field("no_soldeentete", No_SoldeEntete),new Field("no_collection", No_Collection),
                new Field("no_magasin", No_Magasin),new Field("ndemarque",NDemarque),new Field("date", StringSQL.FormatSQLDate(Date))
                                                        },
                                                       no_EntPrixBar);
            return Instruction;
        }

        /// <summary>
        /// pv goes through FormatSQLDecimal and code is lowercased. The price header is referenced
        /// through no_entprixbar.
        /// </summary>
        public static InstructionUpdate PrixCode(string Code, decimal PV, string No_EntPrixBar, string No_PrixCode)
        {
            InstructionUpdate Instruction = new InstructionUpdate("prixcode",
                                              new Field[] {  new Field("code", Code.ToLower()),  new Field("pv", StringSQL.FormatSQLDecimal(PV)),
                                                             new Field("no_entprixbar", No_EntPrixBar) },
                                                       No_PrixCode);
            return Instruction;
        }
        #endregion
    }
}
