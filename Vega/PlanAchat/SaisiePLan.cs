/*
 * Form for entering a purchase plan's quantity and purchase-price targets for the plan whose key
 * is in _No_EntPlan. On load, a background Traitment reads the plan header (detail level, entry
 * level, filter XML) into the GestionDesListe that owns the thirteen selection lists. It then
 * loads plan-wide totals into the total list and the two info lists. Each selection change
 * rebuilds SQL filters from the selected lists, decides whether entry is allowed at that level,
 * and runs a second Traitment whose results fill the detail list, the info lists and, when asked
 * for, a per-size graph.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VReport;
using VReport.Graphs;
using VReport.Graphs.TypeDonnees;
using AvForm;
using DesignProgress;
using LienSGBDM;
using RepCommon;
using RepGestionSQL;
using Parametre;
using TemplateObjet;
using Listes;
using logger;
using LoadResources;

namespace PlanAchat
{
    public partial class SaisiePLan : VForm
    {

        /// <summary>
        /// True only when the selected levels equal NiveauSaisie exactly, no entry-level list has
        /// several values selected, and the user may create or modify plans; drives SaisieBox and
        /// the next/previous buttons.
        /// </summary>
        private bool _ActiveSaisie;
        /// <summary>
        /// True when the selection includes a level outside NiveauSaisie; the detail list then
        /// loses two rows after loading.
        /// </summary>
        private bool _SousSaisie;
        /// <summary>
        /// _SavPA/_SavQte hold the entered totals as loaded for the current selection, and _PA/_Qte
        /// start equal to them; all four are reset to zero on each selection change before the new
        /// read.
        /// </summary>
        private decimal _SavPA;
        private int _SavQte;
        private decimal _PA;
        private int _Qte;
        /// <summary>
        /// Set after each selection load, true when the value at index 6 of the returned context is
        /// zero.
        /// </summary>
        private bool _Create;
        private bool _FocusSaisie;

        /// <summary>
        /// Plan header key; every query filters entplan or detplan on it after quote escaping.
        /// </summary>
        private string _No_EntPlan = "";

        /// <summary>
        /// Holds the thirteen BrowseRetract lists registered in the constructor, plus the plan's
        /// NiveauDetail, NiveauSaisie and FiltreXml read from entplan.
        /// </summary>
        private GestionDesListe _Gestionliste = new GestionDesListe();

        /// <summary>
        /// Shared column list for plan totals: seventeen sums, two constant zero columns and
        /// Count(*) last, twenty columns by position. Callers append their FROM and WHERE text
        /// directly, which is why it ends with a space.
        /// </summary>
        private const string _Lecture = "SELECT SUM(dp.qtestodeb), SUM(dp.pastodeb), SUM(dp.qtestofin), SUM(dp.pastofin), SUM(dp.qtecde), SUM(dp.pacde), SUM(dp.qtevte), SUM(dp.pavte), SUM(dp.qtevts), SUM(dp.pavts), 0, 0, SUM(dp.qteencours), SUM(dp.paencours), SUM(dp.qterestcde), SUM(dp.parestcde), SUM(dp.ca), SUM(dp.remise), SUM(dp.solde), Count(*) ";

        private System.ComponentModel.IContainer components;
        private VegaControl.VTabControl vTabControl1;
        private VegaControl.VTabPage vTabPage1;
        private VegaControl.Templates.VButtonTemplate vAnnuler;
        private VegaControl.Templates.VButtonTemplate vOk;
        private VegaControl.VSplitContainer vSplitContainer1;
        private VegaControl.VSplitContainer vSplitContainer2;
        private Listes.BListView bListInfo1;
        private Browse.BrowseColumnHeader bArbre;
        private VegaControl.VSplitContainer vSplitContainer3;
        private Listes.BListView bListDonnee;
        private Listes.BColumnHeader bStat;
        private Listes.BColumnHeader bPa;
        private Listes.BColumnHeader bQte;
        private Listes.BColumnHeader bPaMoy;
        private Listes.BListView bListInfo2;
        private Listes.BColumnHeader bCa;
        private Listes.BColumnHeader bRemise;
        private Listes.BColumnHeader bSolde;
        private Listes.BColumnHeader bMarge;
        private Listes.BColumnHeader bCde;
        private Listes.BColumnHeader bRec;
        private Listes.BColumnHeader bStock;
        private Listes.BColumnHeader bPMarge;
        private Listes.BColumnHeader bPRemise;
        private Listes.BColumnHeader bPSolde;
        private Listes.BColumnHeader bIndice;
        private Listes.BColumnHeader bRotation;
        private Listes.BColumnHeader bPGeneral;
        private Listes.BColumnHeader bPVariation;
        private BrowseRetract bFamille;
        private BrowseRetract bRayon;
        private BrowseRetract bN4;
        private BrowseRetract bN3;
        private BrowseRetract bN2;
        private BrowseRetract bN1;
        private BrowseRetract bCat4;
        private BrowseRetract bCat3;
        private BrowseRetract bCat2;
        private BrowseRetract bCat1;
        private BrowseRetract bMagasin;
        private BrowseRetract bMarque;
        private BrowseRetract bRfs;
        private Browse.BrowseColumnHeader cMarque;
        private Browse.BrowseColumnHeader cRfs;
        private Browse.BrowseColumnHeader cN2;
        private Browse.BrowseColumnHeader cN1;
        private Browse.BrowseColumnHeader cCat4;
        private Browse.BrowseColumnHeader cCat1;
        private Browse.BrowseColumnHeader cMagasin;
        private Browse.BrowseColumnHeader cN4;
        private Browse.BrowseColumnHeader cN3;
        private Browse.BrowseColumnHeader cCat2;
        private Browse.BrowseColumnHeader cCat3;
        private Browse.BrowseColumnHeader cFamille;
        private Browse.BrowseColumnHeader cRayon;
        private VegaControl.VButton vBAuto;
        private Listes.BStyle bStyle1;
        private Listes.BStyle bStyle2;
        private Listes.BStyle bStyle3;
        private Listes.BStyle bStyle4;
        private Listes.BStyle bStyle5;
        private VegaControl.VSplitContainer vSplitContainer4;
        private Listes.BListView bListDonneeT;
        private Listes.BColumnHeader bStatT;
        private Listes.BColumnHeader bPaT;
        private Listes.BColumnHeader bQteT;
        private Listes.BColumnHeader bPaMoyT;
        private VegaControl.VTabControl vTabControl3;
        private VegaControl.VTabControl vTabControl2;
        private VegaControl.VTabPage vTabPage2;
        private VegaControl.VTabPage vTabPage3;
        private VegaControl.VTabControl vTabControl4;
        private VegaControl.VTabPage vTabPage4;
        private GraphStat.Statistique statGraph1;
        private VegaControl.BoutonSansFocus vUp;
        private VegaControl.BoutonSansFocus vDown;
        private VegaControl.VButton vSuivant;
        private VegaControl.VButton vPrecedent;

        public string No_EntPlan
        {
            get { return _No_EntPlan; }
            set { _No_EntPlan = value; }
        }

        /// <summary>
        /// Registers the lists with the manager, hooks its selection and focus events, and forces
        /// each column header's format and short tag before any data arrives.
        /// </summary>
        public SaisiePLan()
        {
            InitializeComponent();

            _Gestionliste.Add(bRayon);
            _Gestionliste.Add(bFamille);
            _Gestionliste.Add(bRfs);
            _Gestionliste.Add(bMagasin);
            _Gestionliste.Add(bMarque);
            _Gestionliste.Add(bCat1);
            _Gestionliste.Add(bCat2);
            _Gestionliste.Add(bCat3);
            _Gestionliste.Add(bCat4);
            _Gestionliste.Add(bN1);
            _Gestionliste.Add(bN2);
            _Gestionliste.Add(bN3);
            _Gestionliste.Add(bN4);
            _Gestionliste.EvChangeSelection += new EventHandler(_Gestionliste_EvChangeSelection);
            _Gestionliste.EvAvantChangeSelection += new EventHandler(_Gestionliste_EvAvantChangeSelection);
            _Gestionliste.Enter += new EventHandler(_Gestionliste_Enter);
            _Gestionliste.Leave += new EventHandler(_Gestionliste_Leave);

            Browse.AutoFormat.ForceFormat(cRfs, Browse.FormatHeaderType.RFS, "sf");
            Browse.AutoFormat.ForceFormat(cFamille, Browse.FormatHeaderType.FAMILLE, "f");
            Browse.AutoFormat.ForceFormat(cRayon, Browse.FormatHeaderType.RAYON, "r");
            Browse.AutoFormat.ForceFormat(cMarque, Browse.FormatHeaderType.MARQUE, "ma");
            Browse.AutoFormat.ForceFormat(cMagasin, Browse.FormatHeaderType.MAGASIN, "mag");
            Browse.AutoFormat.ForceFormat(cCat1, Browse.FormatHeaderType.CATEGORIE1, "c1");
            Browse.AutoFormat.ForceFormat(cCat2, Browse.FormatHeaderType.CATEGORIE2, "c2");
            Browse.AutoFormat.ForceFormat(cCat3, Browse.FormatHeaderType.CATEGORIE3, "c3");
            Browse.AutoFormat.ForceFormat(cCat4, Browse.FormatHeaderType.CATEGORIE4, "c4");
            Browse.AutoFormat.ForceFormat(cN1, Browse.FormatHeaderType.NIVEAU1, "n1");
            Browse.AutoFormat.ForceFormat(cN2, Browse.FormatHeaderType.NIVEAU2, "n2");
            Browse.AutoFormat.ForceFormat(cN3, Browse.FormatHeaderType.NIVEAU3, "n3");
            Browse.AutoFormat.ForceFormat(cN4, Browse.FormatHeaderType.NIVEAU4, "n4");

            // Each editable list gets its own numeric input control rather than sharing one.
            AvRControlNumeriqueString _ctrlQte = new AvRControlNumeriqueString();
            AvRControlNumeriqueString _ctrlQteT = new AvRControlNumeriqueString();

            this.bListDonnee.ControlSaisies.Add(_ctrlQte);
            this.bListDonneeT.ControlSaisies.Add(_ctrlQteT);

            // Gestion des droits - changemnt de PA / Qté  
            if (!(LienSGBDM.SGBDM.Replicateur.CurrentRights[IOLicence.CSTRights.PlanAchatCreer] | LienSGBDM.SGBDM.Replicateur.CurrentRights[IOLicence.CSTRights.PlanAchatModifier]))
                this.vBAuto.Enabled = false;
        }

        /// <summary>
        /// Chains to the default constructor, so list, format and rights setup happens before the
        /// plan key is stored; the key must be set before the form loads, since every query reads
        /// it.
        /// </summary>
        public SaisiePLan(string No_EntPlan)
            : this()
        {
            _No_EntPlan = No_EntPlan;
        }

        #region UpdateIU

        /// <summary>
        /// Does nothing in design mode; otherwise refits the info lists and applies the theme's
        /// alert colours to three of the row styles.
        /// </summary>
        public override void UpdateIU(UserConfort UserConfort)
        {
            if (Parametre.Params.DesignMode) return;

            base.UpdateIU(UserConfort);

            _CalCulTailleBrowse();

            this.bStyle3.ForeColor = Parametre.CurrentUser.Params.Theme.ParamsCouleurAlert3Html;
            this.bStyle4.ForeColor = Parametre.CurrentUser.Params.Theme.ParamsCouleurAlert3Html;
            this.bStyle5.ForeColor = Parametre.CurrentUser.Params.Theme.ParamsCouleurAlert1Html;
        }

        #endregion

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil. A null value converts to an empty string.
        /// </summary>
        private static string _ProtegeSql(object Valeur)
        {
            return Convert.ToString(Valeur).Replace("'", "''");
        }

        /// <summary>
        /// Sizes the info lists, then starts a background Traitment: its proc reads the header and
        /// totals, and its completion handler puts the results into the lists.
        /// </summary>
        private void SaisiePLan_Load(object sender, EventArgs e)
        {
            _CalCulTailleBrowse();

            Traitment _ReadInfo = new Traitment();
            _ReadInfo.TraitmentProc += new Traitment.TraitmentEventHandler(lecteurInfo_TraitmentProc);
            _ReadInfo.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(readerent_TraitmentComplete);
            _ReadInfo.BeginExecute(this);
        }

        /// <summary>
        /// The header query runs first because readerent_DatasReady sets NiveauSaisie, which
        /// _CalculTotal needs to build its GROUP BY.
        /// </summary>
        private void lecteurInfo_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            SQLReader _readerent = new SQLReader(string.Format("SELECT e.niveaudetail, e.niveausaisie, e.filtrexml FROM entplan AS e WHERE e.no_entplan = '{0}'", _ProtegeSql(_No_EntPlan)));
            _readerent.ThrowErrors = true;
            _readerent.DatasReady += new SQLReader.DataReadyEventHandler(readerent_DatasReady);
            _readerent.Execute(Source);

            _CalculTotal(Source);
        }

        /// <summary>
        /// Computes plan-wide totals with no selection filter and leaves three filled item
        /// collections in the Traitment context.
        /// </summary>
        private void _CalculTotal(Traitment Source)
        {
            string _Select = "";
            string _GroupBy = "";
            BListViewItemCollection _ItemPlan, _ItemInfo1, _ItemInfo2;

            // With an entry level, one GROUP BY column is added per flag set in NiveauSaisie; two
            // flags give ", dp.x, dp.y" and " GROUP BY dp.x, dp.y". With Rien both strings stay
            // empty and the inner query yields a single row.
            if (_Gestionliste.NiveauSaisie != ElementDeSaisie.Rien)
            {
                List<string> _TagDeGroupBy = new List<string>();

                foreach (ElementDeSaisie tmp in Enum.GetValues(typeof(ElementDeSaisie)))
                {
                    if (tmp != ElementDeSaisie.Rien && (_Gestionliste.NiveauSaisie & tmp) != ElementDeSaisie.Rien)
                        _TagDeGroupBy.Add(string.Format("dp.{0}", TagNInterne.Return(_Gestionliste.NiveauSaisie & tmp)));
                }

                _Select = ", " + string.Join(", ", _TagDeGroupBy);
                _GroupBy = " GROUP BY " + string.Join(", ", _TagDeGroupBy);

            }

            // The inner query keeps one MAX of qtesai and pasai per entry-level group, so a value
            // repeated on every detail row of a group counts once; the outer query then sums those
            // per-group values.
            string _DataSQLSelect = string.Format("SELECT SUM(dp.qtesai), SUM(dp.pasai) FROM (SELECT MAX(dp.qtesai) AS qtesai, MAX(dp.pasai) AS pasai {1} FROM detplan AS dp WHERE dp.no_entplan = '{0}'{2}) AS dp", _ProtegeSql(_No_EntPlan), _Select, _GroupBy);


            // Creates the three item collections that the plan reader fills and the completion
            // handler displays.
            _FormeListe(out _ItemPlan, out _ItemInfo1, out _ItemInfo2);

            string _DataPlanSQL = string.Format("{0} FROM detplan AS dp WHERE dp.no_entplan = '{1}'", _Lecture, _ProtegeSql(_No_EntPlan));

            // Both stay zero when the saisie reader returns no context data.
            int _QteSaisie = 0;
            decimal _PaSaisie = 0;

            SQLReader _readerStock = new SQLReader(_DataSQLSelect);
            _readerStock.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readsaisie_DatasTraitment);
            _readerStock.ThrowErrors = true;
            _readerStock.Execute(Source);
            {
                if (_readerStock.ContextReturnData != null)
                {
                    // The saisie totals come back through the reader's context array, index 0 as
                    // int and index 1 as decimal.
                    _QteSaisie = (int)_readerStock.ContextReturnDatas[0];
                    _PaSaisie = (decimal)_readerStock.ContextReturnDatas[1];
                }
            }

            SQLReader _reader = new SQLReader(_DataPlanSQL);
            _reader.ThrowErrors = true;
            _reader.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readPlan_DatasTraitment);
            // The collections and saisie totals go to readPlan_DatasTraitment as the reader's
            // context.
            _reader.Execute(Source, new object[] { _ItemPlan, _ItemInfo1, _ItemInfo2, _QteSaisie, _PaSaisie });

            // readerent_TraitmentComplete reads these three collections back by index on the UI
            // side.
            Source.ContextReturnData = new object[] { _ItemPlan, _ItemInfo1, _ItemInfo2 };
        }

        /// <summary>
        /// On success, swaps in the loaded collections, then shows and sizes the selection lists,
        /// applies the saved filter and generates their contents. The size panel is shown only when
        /// NiveauDetail contains Taille, and both selection panels collapse when NiveauDetail is
        /// Rien. On error the form closes; ForceVisible is called in both cases.
        /// </summary>
        private void readerent_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null)
            {
                bListDonneeT.Items.Clear();

                bListDonneeT.Items = (BListViewItemCollection)Source.ContextReturnDatas[0];
                this.bListInfo1.Items = ((BListViewItemCollection)Source.ContextReturnDatas[1]);
                this.bListInfo2.Items = ((BListViewItemCollection)Source.ContextReturnDatas[2]);

                _Gestionliste.Visible();
                _Gestionliste.DefTaille(vSplitContainer1.Panel1.Height);
                _Gestionliste.ApplicationFiltre();
                _Gestionliste.GeneListe();

                if ((_Gestionliste.NiveauDetail & ElementDeSaisie.Taille) == ElementDeSaisie.Taille)
                    this.vSplitContainer3.Panel2Collapsed = false;
                else
                    this.vSplitContainer3.Panel2Collapsed = true;

                if (_Gestionliste.NiveauDetail == ElementDeSaisie.Rien)
                {
                    this.vSplitContainer1.Panel1Collapsed = true;
                    this.vSplitContainer4.Panel1Collapsed = true;
                }
                else
                {
                    this.vSplitContainer1.Panel1Collapsed = false;
                    this.vSplitContainer4.Panel1Collapsed = false;
                }
            }
            else
                this.Close();

            this.ForceVisible();
        }

        /// <summary>
        /// Reads the header row; if no entplan row matches, UEG_Exception is thrown instead of
        /// leaving the manager's levels unset.
        /// </summary>
        private void readerent_DatasReady(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            if (SqlDataResult.DataReader.Read())
            {
                _Gestionliste.NiveauDetail = (ElementDeSaisie)SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("niveaudetail"));
                _Gestionliste.NiveauSaisie = (ElementDeSaisie)SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("niveausaisie"));
                _Gestionliste.FiltreXml = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("filtrexml"));
            }
            else
            {
                throw new UEG_Exception(16777310);
            }
        }

        /// <summary>
        /// Fits each info list to its header plus one row, with 6 pixels of margin and the
        /// scrollbar height when the horizontal bar is visible, then puts the splitter just below
        /// both lists. A header of 20, a row of 18 and a 17-pixel bar give 61 for one list. Layout
        /// is suspended so the three changes apply together.
        /// </summary>
        private void _CalCulTailleBrowse()
        {
            int _TailleB1 = 6;

            this.SuspendLayout();
            _TailleB1 += bListInfo1.TailleHeader + bListInfo1.Tailleligne;
            if (bListInfo1.IsHScrollVisible())
                _TailleB1 += bListInfo1.HauteurScrollBarH;
            bListInfo1.Height = _TailleB1;

            int _TailleB2 = 6;
            _TailleB2 += bListInfo2.TailleHeader + bListInfo2.Tailleligne;
            if (bListInfo2.IsHScrollVisible())
                _TailleB2 += bListInfo2.HauteurScrollBarH;
            bListInfo2.Height = _TailleB2;

            this.vSplitContainer2.SplitterDistance = _TailleB1 + _TailleB2 + 1;
            this.ResumeLayout();
        }

        /// <summary>
        /// A horizontal scrollbar appearing or disappearing changes the height needed, so both
        /// lists are refitted.
        /// </summary>
        private void bListInfo1_ChangeVisibleHScrollbar(object sender, EventArgs e)
        {
            _CalCulTailleBrowse();
        }

        private void bListInfo2_ChangeVisibleHScrollbar(object sender, EventArgs e)
        {
            _CalCulTailleBrowse();
        }

        /// <summary>
        /// Keeps the selection lists sized to the panel that contains them.
        /// </summary>
        private void vSplitContainer1_Panel1_Resize(object sender, EventArgs e)
        {
            _Gestionliste.DefTaille(vSplitContainer1.Panel1.Height);
        }

        /// <summary>
        /// Restores the lists' saved state under the form's save name after its XML settings are
        /// read.
        /// </summary>
        private void SaisiePLan_ApresLectureXml(object sender, EventArgs e)
        {
            _Gestionliste.Lecture(NomDeSauveGarde);
        }

        /// <summary>
        /// Saves the lists' state under the same name before the form's XML settings are written.
        /// </summary>
        private void SaisiePLan_AvantSauvegardXml(object sender, EventArgs e)
        {
            _Gestionliste.Sauvegarde(NomDeSauveGarde);
        }

        /// <summary>
        /// Rebuilds every query for the new selection, sets the entry state, and starts a
        /// background read whose completion fills the detail list.
        /// </summary>
        private void _Gestionliste_EvChangeSelection(object sender, EventArgs e)
        {
            ElementDeSaisie _NiveauSaisie = ElementDeSaisie.Rien;
            string _SqlSelect, _SqlWhere, _SqlWhereSaisie;
            string _SqlSelectTotal, _SqlSelectTotalDetail;
            string _Select, _GroupBy;

            _SqlSelect = _SqlWhere = _SqlWhereSaisie = "";

            bool _Identique = false;
            // Only visible lists with a valid selection that are not on their total entry add a
            // level and a filter. The second part of SqlChampDeReference, split on '.', names the
            // detplan column.
            foreach (BrowseRetract _list in _Gestionliste.Liste)
            {
                if (_list.Visible && _list.SelectValide() && !_list.TotalList)
                {
                    _NiveauSaisie |= _list.ElementDeSaisie;

                    string[] _Champs = _list.SqlChampDeReference.Split('.');

                    // Several selected values become an IN filter. If the list's level belongs to
                    // NiveauSaisie, the filter also goes to the saisie query and _Identique is
                    // set, which keeps entry closed.
                    if (_list.GetMultiSelect().Count > 1)
                    {
                        string _ChaineString = StringSQL.GenerationIN(_list.GetSelectedNoInterne());
                        _SqlWhere += string.Format(" AND dp.{0} IN({1})", _Champs[1], _ChaineString);

                        if ((_Gestionliste.NiveauSaisie & _list.ElementDeSaisie) == _list.ElementDeSaisie)
                        {
                            _Identique = true;
                            _SqlWhereSaisie += string.Format(" AND dp.{0} IN({1})", _Champs[1], _ChaineString);
                        }
                    }
                    else
                    {
                        // A single value becomes an equality filter; the saisie filter only
                        // receives it when the list's level belongs to NiveauSaisie.
                        _SqlWhere += string.Format(" AND dp.{0} = '{1}'", _Champs[1], _ProtegeSql(_list.ChampDeReference));

                        if ((_Gestionliste.NiveauSaisie & _list.ElementDeSaisie) == _list.ElementDeSaisie)
                            _SqlWhereSaisie += string.Format(" AND dp.{0} = '{1}'", _Champs[1], _ProtegeSql(_list.ChampDeReference));

                        // A single selected sous-famille also yields a query for the size labels
                        // of its grid, in grid order; without it the per-size data is not
                        // requested.
                        if (_list.ElementDeSaisie == ElementDeSaisie.SousFamille)
                            _SqlSelect = string.Format("SELECT lt.libelle, lt.ordre FROM libtaille AS lt LEFT JOIN sous_famille AS sf ON(lt.no_grille_taille = sf.no_grille_taille) WHERE sf.no_sous_famille = '{0}' ORDER BY lt.ordre", _ProtegeSql(_list.ChampDeReference));
                    }
                }
            }

            // Gestion des droits - changemnt de PA /Qté  
            bool _Droit = LienSGBDM.SGBDM.Replicateur.CurrentRights[IOLicence.CSTRights.PlanAchatCreer] | LienSGBDM.SGBDM.Replicateur.CurrentRights[IOLicence.CSTRights.PlanAchatModifier];
            // With NiveauSaisie A|B, one value in A and one in B open entry; adding a list of
            // level C, or picking two values in A, keeps it closed.
            _ActiveSaisie = (_NiveauSaisie == _Gestionliste.NiveauSaisie && !_Identique && _Droit);

            // Cleared here so values from the previous selection do not survive if the new read
            // fails.
            _SavPA = _PA = 0;
            _SavQte = _Qte = 0;
            // Without a detail level, entry happens in the total list and next/previous stay
            // disabled; otherwise the detail list takes entry and the buttons follow
            // _ActiveSaisie.
            if (_Gestionliste.NiveauDetail == ElementDeSaisie.Rien)
            {
                bListDonneeT.SaisieBox = _ActiveSaisie;
                vSuivant.Enabled = false;
                vPrecedent.Enabled = false;
            }
            else
            {
                bListDonnee.SaisieBox = _ActiveSaisie;
                vSuivant.Enabled = _ActiveSaisie;
                vPrecedent.Enabled = _ActiveSaisie;
            }

            // True when the OR adds a flag outside NiveauSaisie: with NiveauSaisie A and selection
            // A|B, A|B differs from A.
            _SousSaisie = (_NiveauSaisie | _Gestionliste.NiveauSaisie) != _Gestionliste.NiveauSaisie;


            // Totals for the selection only; _Lecture already holds the SELECT list and its
            // trailing space.
            _SqlSelectTotal = _Lecture +
            string.Format("FROM detplan AS dp " +
            "WHERE dp.no_entplan = '{0}'{1}", _ProtegeSql(_No_EntPlan), _SqlWhere);

            // Same totals split per size through libtaille, grouped and ordered by lt.ordre.
            _SqlSelectTotalDetail = _Lecture + ", lt.ordre " +
            "FROM detplan AS dp LEFT JOIN libtaille AS lt ON(lt.no_libtaille = dp.no_libtaille)" +
            string.Format("WHERE dp.no_entplan = '{0}'{1} GROUP BY lt.ordre ORDER BY lt.ordre", _ProtegeSql(_No_EntPlan), _SqlWhere);

            _Select = _GroupBy = "";

            // Same GROUP BY construction as in _CalculTotal.
            if (_Gestionliste.NiveauSaisie != ElementDeSaisie.Rien)
            {
                List<string> _TagDeGroupBy = new List<string>(); ;

                foreach (ElementDeSaisie tmp in Enum.GetValues(typeof(ElementDeSaisie)))
                {
                    if (tmp != ElementDeSaisie.Rien && (_Gestionliste.NiveauSaisie & tmp) != ElementDeSaisie.Rien)
                        _TagDeGroupBy.Add(string.Format("dp.{0}", TagNInterne.Return(_Gestionliste.NiveauSaisie & tmp)));
                }

                _Select = ", " + string.Join(", ", _TagDeGroupBy);
                _GroupBy = " GROUP BY " + string.Join(", ", _TagDeGroupBy);

            }

            // Drops the leading " AND " (five characters) of the first filter and turns the rest
            // into a WHERE on the outer query. These filters only cover levels of NiveauSaisie,
            // the same levels the inner query selects and groups by.
            if (_SqlWhereSaisie.Length > 0)
                _SqlWhereSaisie = "WHERE " + _SqlWhereSaisie.Substring(5);

            // Argument {1} is the outer filter, placed after the subquery alias; {2} and {3} are
            // the group columns and GROUP BY.
            string _DataSQLSelect = string.Format("SELECT SUM(dp.qtesai), SUM(dp.pasai) FROM (SELECT MAX(dp.qtesai) AS qtesai, MAX(dp.pasai) AS pasai {2} FROM detplan AS dp WHERE dp.no_entplan = '{0}'{3}) AS dp {1}", _ProtegeSql(_No_EntPlan), _SqlWhereSaisie, _Select, _GroupBy);


            Traitment _ReadInfo = new Traitment();
            _ReadInfo.TraitmentProc += new Traitment.TraitmentEventHandler(RechercheDonnee_TraitmentProc);
            _ReadInfo.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(RechercheDonnee_TraitmentComplete);
            // Passed in order: totals SQL, size-label SQL, per-size SQL, whether sizes are wanted
            // (Taille in NiveauDetail and a size query was built), then the saisie SQL.
            _ReadInfo.BeginExecute(this, _SqlSelectTotal, _SqlSelect, _SqlSelectTotalDetail, (_Gestionliste.NiveauDetail & ElementDeSaisie.Taille) == ElementDeSaisie.Taille && _SqlSelect != "" ? true : false, _DataSQLSelect);
        }

        /// <summary>
        /// On success the context holds: 0 detail items, 1 and 2 info items, 3 a per-size
        /// dictionary or null, 4 entered quantity as int, 5 entered price as decimal, 6 an int
        /// whose zero sets _Create. On error nothing is changed.
        /// </summary>
        private void RechercheDonnee_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null)
            {
                bListDonnee.Items.Clear();

                bListDonnee.Items = (BListViewItemCollection)Source.ContextReturnDatas[0];
                // With a finer selection the rows at positions 7 and 8 are removed: the second
                // RemoveAt(7) takes what was row 8, after the first call shifted it up.
                if (_SousSaisie)
                {
                    bListDonnee.Items.RemoveAt(7);
                    bListDonnee.Items.RemoveAt(7);
                }
                this.bListInfo1.Items = ((BListViewItemCollection)Source.ContextReturnDatas[1]);
                this.bListInfo2.Items = ((BListViewItemCollection)Source.ContextReturnDatas[2]);

                Dictionary<int, DonneesPlan> _ProgTaille = (Dictionary<int, DonneesPlan>)Source.ContextReturnDatas[3];

                // The graph is rebuilt only when per-size data came back.
                if (_ProgTaille != null)
                {
                    // The finally block makes EndGraph run even if clearing or adding a series
                    // throws.
                    statGraph1.BeginGraph();

                    try
                    {
                        statGraph1.Stat.Clear();

                        Serie _SerieStockDeb = new Serie(LoadPack.Translate("Stock début"), "n", TypeGraphSerie.Colonne);
                        Serie _SerieCommandes = new Serie(LoadPack.Translate("Commandes"), "n", TypeGraphSerie.Colonne);
                        Serie _SerieVentes = new Serie(LoadPack.Translate("Ventes totales"), "n", TypeGraphSerie.Colonne);
                        Serie _SerieVentesR = new Serie(LoadPack.Translate("Ventes au rabais"), "n", TypeGraphSerie.Colonne);
                        Serie _SerieRecusT = new Serie(LoadPack.Translate("Reçus + Transférés"), "n", TypeGraphSerie.Colonne);
                        Serie _SerieStockFin = new Serie(LoadPack.Translate("Stock fin"), "n", TypeGraphSerie.Colonne);
                        Serie _SerieRelLiquats = new Serie(LoadPack.Translate("Reliquat de commandes"), "n", TypeGraphSerie.Colonne);
                        Serie _SerieRecusTRealises = new Serie(LoadPack.Translate("Reçus + Transférés réalisés"), "n", TypeGraphSerie.Colonne);
                        int _Indice = 0;

                        foreach (int _Key in _ProgTaille.Keys)
                        {
                            DonneesPlan _Info = _ProgTaille[_Key];

                            // Sizes with an empty label are skipped; labels are upper-cased and
                            // used as the category key in every series.
                            if (_Info.Taille.Length > 0)
                            {

                                _SerieVentes.Add(_Info.Taille.ToUpper(), _Info.Vte);
                                _SerieStockFin.Add(_Info.Taille.ToUpper(), _Info.StockFin);
                                _SerieStockDeb.Add(_Info.Taille.ToUpper(), _Info.StockDeb);
                                _SerieCommandes.Add(_Info.Taille.ToUpper(), _Info.Cde);
                                // Received plus transferred is derived as end stock + sales −
                                // start stock; start 10, sales 4 and end 15 give 9.
                                _SerieRecusT.Add(_Info.Taille.ToUpper(), _Info.StockFin + _Info.Vte - _Info.StockDeb);
                                _SerieVentesR.Add(_Info.Taille.ToUpper(), _Info.Vts);
                                _SerieRelLiquats.Add(_Info.Taille.ToUpper(), _Info.QteRestCde);
                                _SerieRecusTRealises.Add(_Info.Taille.ToUpper(), _Info.StockEncours);
                                _Indice++;
                            }
                        }
                        // All eight series go under the same translated "Quantité" heading, in
                        // this order.
                        statGraph1.Stat.Add(LoadPack.Translate("Quantité"), _SerieStockDeb);
                        statGraph1.Stat.Add(LoadPack.Translate("Quantité"), _SerieCommandes);
                        statGraph1.Stat.Add(LoadPack.Translate("Quantité"), _SerieRecusT);
                        statGraph1.Stat.Add(LoadPack.Translate("Quantité"), _SerieVentes);
                        statGraph1.Stat.Add(LoadPack.Translate("Quantité"), _SerieVentesR);
                        statGraph1.Stat.Add(LoadPack.Translate("Quantité"), _SerieStockFin);
                        statGraph1.Stat.Add(LoadPack.Translate("Quantité"), _SerieRelLiquats);
                        statGraph1.Stat.Add(LoadPack.Translate("Quantité"), _SerieRecusTRealises);
                    }
                    finally
                    {
                        statGraph1.EndGraph();
                    }
                }
                // The working values start equal to the loaded ones.
                _SavQte = (int)Source.ContextReturnDatas[4];
                _Qte = _SavQte;
                _SavPA = (decimal)Source.ContextReturnDatas[5];
                _PA = _SavPA;
                _Create = (int)Source.ContextReturnDatas[6] == 0;

                _ReActive();
            }

        }

        /// <summary>
        /// Acts only when this form is the active form, so a background completion does not move
        /// focus inside an inactive window. It cancels any pending edit, selects row 7, focuses the
        /// list and opens its first cell. The total list is used when NiveauSaisie is Rien, the
        /// detail list otherwise.
        /// </summary>
        private void _ReActive()
        {
            if (this == ActiveForm)
            {
                if (_Gestionliste.NiveauSaisie == ElementDeSaisie.Rien)
                {
                    bListDonneeT.AnnuleSaisie();
                    bListDonneeT.Selected = 7;
                    this.bListDonneeT.Focus();
                    this.bListDonneeT.EditPremiereCase();
                    bListDonneeT.Update();
                }
                else
                {
                    bListDonnee.AnnuleSaisie();
                    bListDonnee.Selected = 7;
                    this.bListDonnee.Focus();
                    bListDonnee.EditPremiereCase();

                    bListDonnee.Update();
                }
            }
        }
    }
}
