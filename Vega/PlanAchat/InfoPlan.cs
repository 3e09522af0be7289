/*
 * Shows a purchase plan's totals (rights, remaining rights, order backlog, received plus
 * transferred) in a list and, when sizes are a detail level, per size in a bar chart; it also
 * recomputes the stored plan figures. Each live control registers in a static list and subscribes
 * to static events. A read started by LecturePlan runs lectureDetail_TraitmentProc under _Mutex,
 * which keeps the plan header and the last filter values in static fields so that a repeated
 * identical request skips the database. The completion handler stores the result in _Items and
 * _DicTaille and raises _EvAffectation, so one read refreshes every registered control. CalculPlan
 * adds up movements and open orders by the plan's detail levels, writes them to detplan through
 * the replicator in batches, then calls ResetLecture so the displays reload.
 */
namespace PlanAchat
{
    using DesignProgress;
    using ExtractionWindow;
    using Listes;
    using LienSGBDM;
    using LoadResources;
    using logger;
    using Parametre;
    using RepClient;
    using RepCommon;
    using RepCommon.Constantes;
    using RepGestionBase;
    using RepGestionBase.Replication;
    using RepGestionSQL;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using TemplateObjet;
    using VReport.Graphs.TypeDonnees;
    using VReport;
    using Replication = RepGestionBase.Replication;

    public partial class InfoPlan : VegaControl.VUserControl
    {
        /// <summary>
        /// Lock object shared by the instance registry and the whole reading procedure, so the
        /// static cache fields below are changed by one read at a time.
        /// </summary>
        private static readonly object _Mutex = new object();
        /// <summary>
        /// Plan number passed by every refresh path (ResetLecture, the EvChangeDefaut handler and
        /// UpdateIU); changing it only takes effect on the next read.
        /// </summary>
        public static string PlanAchatDefaut = "";

        /// <summary>
        /// Plan whose header was last read. A requested plan that differs from it forces a header
        /// read; ResetLecture and readEnt_DatasTraitment set it to "" to force a reread or to mark
        /// the plan as not usable.
        /// </summary>
        private static string _No_EntPlan = "";

        /// <summary>
        /// Detail flags read from entplan.niveaudetail; the Taille bit decides whether per-size
        /// figures are read and whether the chart panel is shown.
        /// </summary>
        private static RepCommon.ElementDeSaisie _NiveauDetail = 0;
        /// <summary>
        /// Entry flags read from entplan.niveausaisie; they decide which filter values become WHERE
        /// conditions and which columns form the grouping key when the entered rights are added up.
        /// </summary>
        private static RepCommon.ElementDeSaisie _NiveauSaisie = 0;
        /// <summary>
        /// Update mode of the plan header; any value other than MiseEnReception makes
        /// readEnt_DatasTraitment reject the plan.
        /// </summary>
        private static RepCommon.OpMaj _Maj = 0;
        /// <summary>
        /// Start of the plan's collection, taken from the header query.
        /// </summary>
        private static DateTime _DateDebut = DateTime.MinValue;
        /// <summary>
        /// Last day of the plan's collection: the next collection's start minus one day, or
        /// DateTime.MaxValue when no later collection exists.
        /// </summary>
        private static DateTime _DateFin = DateTime.MinValue;
        /// <summary>
        /// Once a header has been read, this holds the requested collection (possibly ""), not the
        /// plan's own one, and it is what later refreshes pass back in.
        /// </summary>
        private static string _No_Collection = "";

        /// <summary>
        /// Set from _CalNiveauSql: true when at least one entry level of the plan has no filter
        /// value, and reset to true when no plan is selected.
        /// </summary>
        private static bool _PasDePlan = true;

        /// <summary>
        /// The filter values of the last full computation. lectureDetail_TraitmentProc compares the
        /// incoming values with these and skips the totals queries when none of them changed and
        /// the header was not reread.
        /// </summary>
        private static string _No_Magasin = "";
        private static string _No_Marque = "";
        private static string _No_Sous_Famille = "";
        private static string _No_Categorie1 = "";
        private static string _No_Categorie2 = "";
        private static string _No_Categorie3 = "";
        private static string _No_Categorie4 = "";
        private static string _No_Niveau1 = "";
        private static string _No_Niveau2 = "";
        private static string _No_Niveau3 = "";
        private static string _No_Niveau4 = "";
        /// <summary>
        /// Date given with the last request that led to a header read; stored by
        /// readEnt_DatasTraitment and passed back by refreshes.
        /// </summary>
        private static DateTime _Date = DateTime.MinValue;
        /// <summary>
        /// Latest modification time seen in any read result; it only ever moves forward.
        /// </summary>
        public static DateTime DateDernierModif = DateTime.MinValue;

        /// <summary>
        /// Controls built outside design mode, added by the constructor and removed when their form
        /// closes; ResetLecture borrows the form of the first one that is not disposed.
        /// </summary>
        private static List<InfoPlan> _ListeControlInfo = new List<InfoPlan>();

        /// <summary>
        /// Last list rows broadcast to the controls; it is kept so that a read that returns nothing
        /// rebroadcasts the previous rows instead of clearing the display.
        /// </summary>
        private static Listes.BListViewItemCollection _Items = null;
        /// <summary>
        /// Per-size figures of the last read, keyed by the size's order in its grid; null when
        /// sizes are not a detail level or no sub-family is selected.
        /// </summary>
        public static Dictionary<int, DonneesPlan> _DicTaille = null;

        /// <summary>
        /// Raised by the completion handler with the shared rows and sizes; every registered
        /// control handles it, so all of them show the same collection object.
        /// </summary>
        private static event EventHandler<ItemsEventArgs> _EvAffectation;

        /// <summary>
        /// Subscriptions and registration happen only at run time. InfoPlan_FormClosed undoes them,
        /// and until then the static events keep this instance reachable.
        /// </summary>
        public InfoPlan()
        {
            InitializeComponent();
            
            if (!Parametre.Params.DesignMode)
            {
                _EvAffectation += InfoPlan__EvAffectation;
                EvChangeDefaut += InfoPlan_EvChangeDefaut;
                lock (_Mutex)
                    _ListeControlInfo.Add(this);
            }
        }

        /// <summary>
        /// Forces a full reload: clearing _No_EntPlan makes the next read fetch the header again.
        /// Only one read is started, from the first live control's form, because _EvAffectation
        /// already delivers its result to every control; with no live control nothing is read.
        /// </summary>
        static public void ResetLecture()
        {
            lock (_Mutex)
            {
                _No_EntPlan = "";

                foreach (InfoPlan Info in _ListeControlInfo)
                {
                    if (!Info.IsDisposed)
                    {
                        LecturePlan(Info.FindForm(), PlanAchatDefaut, _No_Collection, _Date, _No_Magasin, _No_Marque, _No_Sous_Famille, _No_Categorie1, _No_Categorie2, _No_Categorie3, _No_Categorie4, _No_Niveau1, _No_Niveau2, _No_Niveau3, _No_Niveau4);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Static notice that the default plan changed; unlike ResetLecture, each subscribed
        /// control starts its own read when it fires.
        /// </summary>
        private static event EventHandler EvChangeDefaut;

        public static void OnEvChangeDefaut()
        {
            // The event is null when no control is subscribed, for example before any has been
            // built or after all forms have closed.
            if (EvChangeDefaut != null)
            {
                EvChangeDefaut(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rereads with the current default plan and the cached filter values; a disposed control
        /// whose form has not yet raised FormClosed is skipped.
        /// </summary>
        private void InfoPlan_EvChangeDefaut(object sender, EventArgs e)
        {
            if (this.IsDisposed)
                return;

            LecturePlan(this.FindForm(), PlanAchatDefaut, _No_Collection, _Date, _No_Magasin, _No_Marque, _No_Sous_Famille, _No_Categorie1, _No_Categorie2, _No_Categorie3, _No_Categorie4, _No_Niveau1, _No_Niveau2, _No_Niveau3, _No_Niveau4);
        }

        /// <summary>
        /// Refreshes only when the replicator link state has the ConnectedSingle bit; with any
        /// other state the display keeps its last rows.
        /// </summary>
        public override void UpdateIU(UserConfort UserConfort)
        {
            if (Params.DesignMode)
                return;

            base.UpdateIU(UserConfort);

            if ((SGBDM.Replicateur.LinkState & RepClient.RepStream.RepLinkStates.ConnectedSingle) > 0)
            {
                LecturePlan(this.FindForm(), PlanAchatDefaut, _No_Collection, _Date, _No_Magasin, _No_Marque, _No_Sous_Famille, _No_Categorie1, _No_Categorie2, _No_Categorie3, _No_Categorie4, _No_Niveau1, _No_Niveau2, _No_Niveau3, _No_Niveau4);
            }
        }

        /// <summary>
        /// Applies a broadcast to this control. The reference check skips work when the same
        /// collection is broadcast again, which happens whenever a read found nothing new and the
        /// completion handler resent the cached _Items.
        /// </summary>
        private void InfoPlan__EvAffectation(object sender, ItemsEventArgs e)
        {
            if (this.IsDisposed)
                return;

            if (bListDonnee.Items != e.Items)
            {
                bListDonnee.Items = e.Items;
                bListDonnee.Invalidate();

                // The chart panel is shown only when the plan's detail flags include Taille;
                // otherwise the list takes the whole width.
                if ((_NiveauDetail & ElementDeSaisie.Taille) == ElementDeSaisie.Taille)
                {
                    this.vSplitContainer1.Panel2Collapsed = false;

                    if (e.DicTaille != null)
                    {
                        // BeginGraph and EndGraph bracket the rebuild, and the finally block makes
                        // sure EndGraph runs even if adding points throws.
                        this.statGraph1.BeginGraph();
                        try
                        {
                            this.statGraph1.Stat.Clear();

                            // Two series, backlog and received plus transferred, are drawn side by
                            // side for each size label.
                            Serie Reliquat = new Serie(LoadPack.Translate("Reliquat de commandes"), "n", TypeGraphSerie.Barre_cote_a_cote);
                            Serie Stock = new Serie(LoadPack.Translate("Reçus + Transférés réalisés"), "n", TypeGraphSerie.Barre_cote_a_cote);

                            int Qte = 0;
                            
                            foreach (int ordre in e.DicTaille.Keys)
                            {
                                DonneesPlan donne = e.DicTaille[ordre];

                                // Grid entries with an empty label are left out of the chart; the
                                // keys are enumerated in the dictionary's order, which for a
                                // dictionary filled in ascending ordre and never shrunk follows
                                // the grid order.
                                if (donne.Taille.Length > 0)
                                {
                                    Reliquat.Add(donne.Taille.ToUpper(), new decimal(donne.QteRestCde));
                                    Stock.Add(donne.Taille.ToUpper(), new decimal(donne.StockEncours));
                                    Qte++;
                                }
                            }
                            // Both series go in under the same translated category, so they share
                            // one chart.
                            this.statGraph1.Stat.Add(LoadPack.Translate("Quantité"), Reliquat);
                            this.statGraph1.Stat.Add(LoadPack.Translate("Quantité"), Stock);
                        }
                        finally
                        {
                            this.statGraph1.EndGraph();
                        }
                    }
                    else
                    {
                        // Sizes are a detail level but no per-size data came back (no sub-family
                        // selected), so the chart is only cleared.
                        this.statGraph1.BeginGraph();
                        try
                        {
                            this.statGraph1.Stat.Clear();
                        }
                        finally
                        {
                            this.statGraph1.EndGraph();
                        }
                    }
                }
                else
                {
                    this.vSplitContainer1.Panel2Collapsed = true;
                }
            }
        }

        /// <summary>
        /// Builds the six empty rows whose positions readdetail_DatasTraitment fills by index: 0
        /// rights, 1 remaining rights, 2 order backlog, 3 backlog percentages, 4 received plus
        /// transferred, 5 their percentages. Each row has four cells matching the list's columns:
        /// label, purchase price, quantity and average price. Changing the order or count here
        /// breaks those index writes.
        /// </summary>
        private static void _FormeListe(out BListViewItemCollection items)
        {
            items = new BListViewItemCollection();
            BListViewItem data;

            data = new BListViewItem(4);
            data.data[0].donnee = LoadPack.Translate("Droits aux achats");
            data.data[1].donnee = "";
            data.data[2].donnee = "";
            data.data[3].donnee = "";
            // Total, SousTotal and Calcul appearances select the row styles; rows 2 and 4 keep the
            // default appearance.
            data.data[0].Apparence = BListView.Styles_Item.Total;
            data.data[1].Apparence = BListView.Styles_Item.Total;
            data.data[2].Apparence = BListView.Styles_Item.Total;
            data.data[3].Apparence = BListView.Styles_Item.Total;
            items.Add(data);

            data = new BListViewItem(4);
            data.data[0].donnee = LoadPack.Translate("Reste des droits aux achats");
            data.data[1].donnee = "";
            data.data[2].donnee = "";
            data.data[3].donnee = "";
            data.data[0].Apparence = BListView.Styles_Item.SousTotal;
            data.data[1].Apparence = BListView.Styles_Item.SousTotal;
            data.data[2].Apparence = BListView.Styles_Item.SousTotal;
            data.data[3].Apparence = BListView.Styles_Item.SousTotal;
            items.Add(data);

            data = new BListViewItem(4);
            data.data[0].donnee = LoadPack.Translate("Reliquat de commandes");
            data.data[1].donnee = "";
            data.data[2].donnee = "";
            data.data[3].donnee = "";
            items.Add(data);

            data = new BListViewItem(4);
            data.data[0].donnee = LoadPack.Translate("% Reliquats de commandes");
            data.data[1].donnee = "";
            data.data[2].donnee = "";
            data.data[3].donnee = "";
            data.data[0].Apparence = BListView.Styles_Item.Calcul;
            data.data[1].Apparence = BListView.Styles_Item.Calcul;
            data.data[2].Apparence = BListView.Styles_Item.Calcul;
            data.data[3].Apparence = BListView.Styles_Item.Calcul;
            items.Add(data);

            data = new BListViewItem(4);
            data.data[0].donnee = LoadPack.Translate("Reçus + Transférés réalisés");
            data.data[1].donnee = "";
            data.data[2].donnee = "";
            data.data[3].donnee = "";
            items.Add(data);

            data = new BListViewItem(4);
            data.data[0].donnee = LoadPack.Translate("% Reçus + Transférés réalisés");
            data.data[1].donnee = "";
            data.data[2].donnee = "";
            data.data[3].donnee = "";
            data.data[0].Apparence = BListView.Styles_Item.Calcul;
            data.data[1].Apparence = BListView.Styles_Item.Calcul;
            data.data[2].Apparence = BListView.Styles_Item.Calcul;
            data.data[3].Apparence = BListView.Styles_Item.Calcul;
            items.Add(data);
        }

        /// <summary>
        /// Starts one read. The form goes to BeginExecute on its own, and the fourteen remaining
        /// values become ContextDatas 0 to 13, in the order lectureDetail_TraitmentProc reads them
        /// back. Each call creates its own Traitment bound to the static handlers.
        /// </summary>
        public static void LecturePlan(Form Form, string No_EntPlan, string No_Collection, 
                                DateTime Date, string No_Magasin, string No_Marque, string No_Sous_Famille,
                                string No_Categorie1, string No_Categorie2, string No_Categorie3, 
                                string No_Categorie4, string No_Niveau1, string No_Niveau2, string No_Niveau3, string No_Niveau4)
        {
            Traitment LectureDetail = new Traitment();
            LectureDetail.TraitmentProc += new Traitment.TraitmentEventHandler(lectureDetail_TraitmentProc);
            LectureDetail.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(lectureDetail_TraitmentComplete);

            LectureDetail.BeginExecute(Form, 
                                    No_EntPlan, No_Collection, Date, No_Magasin, No_Marque, No_Sous_Famille,
                                    No_Categorie1, No_Categorie2, No_Categorie3, 
                                    No_Categorie4, No_Niveau1, No_Niveau2, No_Niveau3, No_Niveau4);
        }

        /// <summary>
        /// Runs when a read ends. On error nothing is stored or broadcast. When the procedure
        /// returned nothing (plan and filters unchanged), the cached _Items is broadcast again; if
        /// no read has ever produced rows, an empty skeleton is built first.
        /// </summary>
        private static void lectureDetail_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null)
            {
                if (Source.ContextReturnData != null)
                {
                    // The returned array holds rows, sizes and modification time at indexes 0, 1
                    // and 2, matching what lectureDetail_TraitmentProc puts in ContextReturnData.
                    _Items = (BListViewItemCollection)Source.ContextReturnDatas[0];
                    _DicTaille = (Dictionary<int, DonneesPlan>)Source.ContextReturnDatas[1];

                    if (Source.ContextReturnDatas[2] != null)
                    {
                        DateTime Date = (DateTime)Source.ContextReturnDatas[2];
                        if (DateDernierModif < Date)
                            DateDernierModif = Date;
                    }
                }
                else if (_Items == null)
                {
                    _FormeListe(out _Items);
                    _DicTaille = null;
                }

                if (_EvAffectation != null)
                {
                    _EvAffectation(Source, new ItemsEventArgs(_Items, _DicTaille));
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal: a value containing
        /// one quote comes back with that quote written twice. Null passes through as null.
        /// </summary>
        private static string _EchapperSql(string Valeur)
        {
            return Valeur == null ? null : Valeur.Replace("'", "''");
        }

        /// <summary>
        /// Reading procedure. It runs entirely under _Mutex because it reads and writes the static
        /// cache fields, and reads the header only when the plan changed. Totals are recomputed
        /// only when the plan or any filter value changed; otherwise ContextReturnData stays unset
        /// and the completion handler reuses _Items.
        /// </summary>
        private static void lectureDetail_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            lock (_Mutex)
            {
                DateTime DateModif = DateTime.MinValue;

                RepStream Replicateur = SGBDM.Replicateur;
                if (Replicateur != null)
                {
                    // Asks the replicator about the entplan and detplan tables. When the answer
                    // has more than two strings, entries 1 and 2 are parsed as SQL date-times and
                    // the later one becomes the modification time returned with the rows.
                    RepMessage MessageRetour = Replicateur.Send(Source, NetworkLayer.Comm.VNWPacket.BuildQuery("querycache", "entplan, detplan"));
                    if (MessageRetour.StringDatas.Length > 2)
                    {
                        DateModif = StringSQL.FromSQLDateTime(MessageRetour.StringDatas[1]);
                        
                        DateTime DateModifDetail = StringSQL.FromSQLDateTime(MessageRetour.StringDatas[2]);
                        if (DateModifDetail > DateModif)
                            DateModif = DateModifDetail;
                    }
                }

                string No_EntPlan = (string)Source.ContextDatas[0];
                string No_Collection = (string)Source.ContextDatas[1];
                DateTime Date = (DateTime)Source.ContextDatas[2];
                string Magasin = (string)Source.ContextDatas[3];
                string Marque = (string)Source.ContextDatas[4];
                string Sous_Famille = (string)Source.ContextDatas[5];
                string Categorie1 = (string)Source.ContextDatas[6];
                string Categorie2 = (string)Source.ContextDatas[7];
                string Categorie3 = (string)Source.ContextDatas[8];
                string Categorie4 = (string)Source.ContextDatas[9];
                string Niveau1 = (string)Source.ContextDatas[10];
                string Niveau2 = (string)Source.ContextDatas[11];
                string Niveau3 = (string)Source.ContextDatas[12];
                string Niveau4 = (string)Source.ContextDatas[13];

                // Cancellation checkpoint; the same call appears between each of the expensive
                // steps below.
                Source.CancelCheck();

                // An empty request clears the cached plan, so the branch at the test on
                // _No_EntPlan below produces the empty skeleton without reading a header.
                if (No_EntPlan == "")
                    _No_EntPlan = "";

                bool ForceLecture = false;
                // The header is read only for a new plan. When readEnt_DatasTraitment rejects a
                // plan it resets _No_EntPlan to "", so the next request for the same plan reads
                // the header again instead of reusing the rejection.
                if (No_EntPlan != _No_EntPlan)
                {
                    ForceLecture = true;
                    _No_EntPlan = No_EntPlan;

                    // Reads the plan's levels and update mode, its collection, that collection's
                    // start, and the earliest later collection start, which readEnt_DatasTraitment
                    // turns into the collection's last day.
                    string SqlEnt = string.Format("SELECT e.niveaudetail, e.niveausaisie, e.maj, e.no_collection, c.date_debut, (SELECT MIN(c1.date_debut) FROM collection AS c1 WHERE c1.date_debut > c.date_debut) FROM entplan AS e LEFT JOIN collection AS c ON(e.no_collection = c.no_collection) WHERE e.no_entplan = '{0}'", _EchapperSql(No_EntPlan));

                    SQLDirectReader readEnt = new SQLDirectReader(SGBDM.ListeConnexions, SqlEnt);
                    readEnt.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readEnt_DatasTraitment);
                    // The requested collection and date go to the reader as context 0 and 1 so the
                    // handler can check the plan against them.
                    readEnt.Execute(Source, No_Collection, Date);
                    Source.CancelCheck();
                }

                // No plan, or the plan was just rejected: the levels are reset so the chart panel
                // collapses, and empty rows with an empty (not null) size dictionary are returned.
                if (_No_EntPlan == "")
                {
                    BListViewItemCollection items;
                    _FormeListe(out items);

                    _NiveauDetail = 0;
                    _NiveauSaisie = 0;
                    _PasDePlan = true;

                    Source.ContextReturnData = new object[]{ items, new Dictionary<int, DonneesPlan>(), DateModif };
                }
                else
                {
                    // Only the level filter values are compared here; the collection and date are
                    // checked only when a header is read.
                    if (ForceLecture || _No_Magasin != Magasin || _No_Marque != Marque || _No_Niveau1 != Niveau1 
                                    || _No_Niveau2 != Niveau2 || _No_Niveau3 != Niveau3 || _No_Niveau4 != Niveau4
                                    || _No_Categorie1 != Categorie1 || _No_Categorie2 != Categorie2 || _No_Categorie3 != Categorie3 
                                    || _No_Categorie4 != Categorie4 || _No_Sous_Famille != Sous_Famille)
                    {
                        string SqlWhere, SqlGroup;
                        // Builds the WHERE that pins the plan and every entry level that has a
                        // value, and records whether any entry level was left without a value.
                        _PasDePlan = _CalNiveauSql(_NiveauSaisie, out SqlWhere, out SqlGroup,  Magasin,  Marque,  Sous_Famille,  Categorie1,  Categorie2,  Categorie3,  Categorie4,  Niveau1,  Niveau2,  Niveau3,  Niveau4);
                        List<string> SqlChamps = new List<string>();
                        string SqlBorne = "";
                        // CalculBorne fills SqlChamps with no_entplan followed by one column per
                        // entry level; SqlBorne is built but only the column list is used here.
                        CalculBorne(SqlChamps, ref SqlBorne, _NiveauSaisie);
                        // The inner query keeps one MAX per distinct combination of plan and
                        // entry-level columns, and the outer query sums those, so rights repeated
                        // across rows of one combination count once. With fields no_entplan, x, y
                        // the GROUP BY reads dp.no_entplan, dp.x, dp.y.
                        string SqlSaisie = string.Format("SELECT SUM(dp.qtesai), SUM(dp.pasai) FROM (SELECT MAX(dp.qtesai) AS qtesai, MAX(dp.pasai) AS pasai FROM detplan AS dp WHERE {0} GROUP BY dp.{1}) AS dp", SqlWhere, string.Join(", dp.", SqlChamps));

                        string SqlWhereStock, SqlGroupStock;
                        _CalNiveauSql(_NiveauSaisie, out SqlWhereStock, out SqlGroupStock, Magasin, Marque, Sous_Famille, Categorie1, Categorie2, Categorie3, Categorie4, Niveau1, Niveau2, Niveau3, Niveau4);
                        // Each grouped column is also pinned by an equality in the WHERE, so this
                        // GROUP BY yields at most one row, which is all readdetail_DatasTraitment
                        // reads.
                        if (SqlGroupStock.Length > 0)
                        {
                            SqlGroupStock = " GROUP BY " + SqlGroupStock;
                        }
                        string SqlDetail = "SELECT SUM(dp.qteencours), SUM(dp.paencours), SUM(dp.qterestcde), SUM(dp.parestcde) FROM detplan AS dp WHERE " + SqlWhereStock + SqlGroupStock;
                        // Same filters as the detail query but one row per size order, joined to
                        // libtaille to get that order.
                        string SqlTaille = "SELECT SUM(dp.qteencours), SUM(dp.paencours), SUM(dp.qterestcde), SUM(dp.parestcde) , lt.ordre FROM detplan AS dp LEFT JOIN libtaille AS lt ON(lt.no_libtaille = dp.no_libtaille)" +
                                            string.Format("WHERE {0} GROUP BY lt.ordre ORDER BY lt.ordre", SqlWhereStock);

                        BListViewItemCollection items;
                        _FormeListe(out items);

                        Source.CancelCheck();

                        // The rights stay at zero when the entry query returns no row.
                        int QteDroits = 0;
                        Decimal PaDroits = 0;

                        SQLDirectReader SaisieReader = new SQLDirectReader(SGBDM.ListeConnexions, SqlSaisie);
                        SaisieReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readsaisie_DatasTraitment);
                        SaisieReader.Execute(Source);
                        if (SaisieReader.ContextReturnData != null)
                        {
                            QteDroits = (int)SaisieReader.ContextReturnDatas[0];
                            PaDroits = (decimal)SaisieReader.ContextReturnDatas[1];
                        }
                        Source.CancelCheck();

                        SQLDirectReader DetailReader = new SQLDirectReader(SGBDM.ListeConnexions, SqlDetail);
                        DetailReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readdetail_DatasTraitment);
                        // The rows and the rights are handed to the detail reader as context 0 to
                        // 2; it writes the computed cells straight into items.
                        DetailReader.Execute(Source, items, QteDroits, PaDroits);

                        Dictionary<int, DonneesPlan> dicTaille = null;

                        // Sizes need both the Taille detail flag and a chosen sub-family, since
                        // the size grid comes from the sub-family.
                        if ((_NiveauDetail & ElementDeSaisie.Taille) == ElementDeSaisie.Taille && Sous_Famille != "")
                        {
                            string SqlGrilleTaille = string.Format("SELECT lt.libelle, lt.ordre FROM libtaille AS lt LEFT JOIN sous_famille AS sf ON(lt.no_grille_taille = sf.no_grille_taille) WHERE sf.no_sous_famille = '{0}' ORDER BY lt.ordre", _EchapperSql(Sous_Famille));

                            SQLDirectReader grille = new SQLDirectReader(SGBDM.ListeConnexions, SqlGrilleTaille);
                            grille.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readgrille_DatasTraitment);
                            grille.Execute(Source);
                            // The grid reader returns one entry per size order with its label; the
                            // size reader then fills figures only into orders present in that
                            // grid.
                            dicTaille = (Dictionary<int, DonneesPlan>)grille.ContextReturnData;

                            SQLDirectReader TailleReader = new SQLDirectReader(SGBDM.ListeConnexions, SqlTaille);
                            TailleReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readtaille_DatasTraitment);
                            TailleReader.Execute(Source, dicTaille);
                        }
                        // Order must match what lectureDetail_TraitmentComplete reads: rows,
                        // sizes, modification time.
                        Source.ContextReturnData = new object[] { items, dicTaille, DateModif };

                        // The filter cache is updated only after every query has succeeded; a
                        // cancel or error before this point leaves the old values, so the next
                        // call recomputes.
                        _No_Magasin = Magasin;
                        _No_Marque = Marque;
                        _No_Niveau1 = Niveau1;
                        _No_Niveau2 = Niveau2;
                        _No_Niveau3 = Niveau3;
                        _No_Niveau4 = Niveau4;

                        _No_Categorie1 = Categorie1;
                        _No_Categorie2 = Categorie2;
                        _No_Categorie3 = Categorie3;
                        _No_Categorie4 = Categorie4;
                        _No_Sous_Famille = Sous_Famille;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the size dictionary keyed by lt.ordre with the size label; Dictionary.Add throws
        /// if the grid contains the same order twice.
        /// </summary>
        private static void readgrille_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            Dictionary<int, DonneesPlan> Donnees = new Dictionary<int, DonneesPlan>();

            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();

                DonneesPlan Item = new DonneesPlan();
                Item.Taille = SqlDataResult.DataReader.GetString(0);

                Donnees.Add(SqlDataResult.DataReader.GetInt32(1), Item);
            }

            Reader.ContextReturnData = Donnees;
        }

        /// <summary>
        /// Copies the four sums of each size row into the grid entry with the same ordre, found by
        /// column name; rows whose order is not in the grid are dropped.
        /// </summary>
        private static void readtaille_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            Dictionary<int, DonneesPlan> Donnees = (Dictionary<int, DonneesPlan>)Reader.ContextDatas[0];

            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();

                int ordre = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("ordre"));
                if (Donnees.ContainsKey(ordre))
                {
                    Donnees[ordre].StockEncours = SqlDataResult.DataReader.GetInt32(0);
                    Donnees[ordre].PaEncours = SqlDataResult.DataReader.GetDecimal(1);
                    Donnees[ordre].QteRestCde = SqlDataResult.DataReader.GetInt32(2);
                    Donnees[ordre].PaRestCde = SqlDataResult.DataReader.GetDecimal(3);
                }
            }
        }

        /// <summary>
        /// Returns quantity and amount of the entered rights as an int and a decimal; with no row
        /// ContextReturnData stays null and the caller keeps zero.
        /// </summary>
        private static void readsaisie_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            if (SqlDataResult.DataReader.Read())
            {
                Reader.ContextReturnData = new object[] { SqlDataResult.DataReader.GetInt32(0), SqlDataResult.DataReader.GetDecimal(1) };
            }
        }

        /// <summary>
        /// Reads the plan header into the static fields and decides whether the plan may be shown.
        /// No row raises the error for a missing plan.
        /// </summary>
        private static void readEnt_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            string No_CollectionDemandee = (string)Reader.ContextDatas[0];
            DateTime Date = (DateTime)Reader.ContextDatas[1];

            if (!SqlDataResult.DataReader.Read())
                throw new UEG_Exception(0x0100005E, new object[0]);

            _NiveauDetail = (ElementDeSaisie)SqlDataResult.DataReader.GetInt32(0);
            _NiveauSaisie = (ElementDeSaisie)SqlDataResult.DataReader.GetInt32(1);
            _Maj = (RepCommon.OpMaj)SqlDataResult.DataReader.GetInt32(2);
            _No_Collection = SqlDataResult.DataReader.GetString(3);
            _DateDebut = SqlDataResult.DataReader.GetDateTime(4);
            // A null second date means no later collection, so the end is left open. With the next
            // collection starting on day 10, the last day is day 9.
            _DateFin = SqlDataResult.DataReader.IsDBNull(5) ? DateTime.MaxValue : SqlDataResult.DataReader.GetDateTime(5).AddDays(-1);

            // The plan is rejected, by clearing _No_EntPlan, when it is not in MiseEnReception
            // mode, when a specific collection was requested and differs from the plan's, or when
            // a date was given outside the start to last-day range (both ends included).
            if (_Maj != RepCommon.OpMaj.MiseEnReception || (No_CollectionDemandee != "" && No_CollectionDemandee != _No_Collection)
                || (Date != DateTime.MinValue && (Date < _DateDebut || Date > _DateFin)))
                _No_EntPlan = "";

            // The requested collection and date overwrite the plan's values, so later refreshes
            // repeat the same request.
            _No_Collection = No_CollectionDemandee;
            _Date = Date;
        }

        /// <summary>
        /// Fills the skeleton rows from the single detail row. Remaining rights are rights minus
        /// received minus backlog; averages are price divided by quantity with the user's decimal
        /// count, amounts have no decimals, and each division is skipped when its divisor is zero,
        /// leaving the cell empty.
        /// </summary>
        private static void readdetail_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            if (!SqlDataResult.DataReader.Read())
                return;

            BListViewItemCollection items = (BListViewItemCollection)Reader.ContextDatas[0];
            int QteDroits = (int)Reader.ContextDatas[1];
            Decimal PaDroits = (decimal)Reader.ContextDatas[2];
      
            int QteEncours = SqlDataResult.DataReader.GetInt32(0);
            decimal PaEncours = SqlDataResult.DataReader.GetDecimal(1);
            int QteReliquat = SqlDataResult.DataReader.GetInt32(2);
            decimal PaReliquat = SqlDataResult.DataReader.GetDecimal(3);
            // With 100 units and 5000 in rights, 30 units and 1500 received and 20 units and 1000
            // in backlog, remaining is 50 units and 2500, giving an average of 50.
            int QteReste = QteDroits - QteEncours - QteReliquat;
            decimal PaReste = PaDroits - PaEncours - PaReliquat;

            items[0].data[1].donnee = string.Format("{0:n0}", PaDroits);
            items[0].data[2].donnee = string.Format("{0}", QteDroits);
            if (QteDroits != 0)
                items[0].data[3].donnee = string.Format("{0:n" + CurrentUser.Params.Comportement.TailleDecimal + "}", PaDroits / QteDroits);

            items[1].data[1].donnee = string.Format("{0:n0}", PaReste);
            items[1].data[2].donnee = string.Format("{0}", QteReste);
            if (QteReste != 0)
                items[1].data[3].donnee = string.Format("{0:n" + CurrentUser.Params.Comportement.TailleDecimal + "}", PaReste / QteReste);

            items[2].data[1].donnee = string.Format("{0:n0}", PaReliquat);
            items[2].data[2].donnee = string.Format("{0}", QteReliquat);
            if (QteReliquat != 0)
                items[2].data[3].donnee = string.Format("{0:n" + CurrentUser.Params.Comportement.TailleDecimal + "}", PaReliquat / QteReliquat);

            // Percentages are taken against the rights: backlog 1000 over rights 5000 shows 20 %,
            // and 20 units over 100 also shows 20 %. The average column of rows 3 and 5 is left
            // empty.
            if (PaDroits != 0)
                items[3].data[1].donnee = string.Format("{0:p}", PaReliquat / PaDroits);
            if (QteDroits != 0)
                items[3].data[2].donnee = string.Format("{0:p}", ((decimal)QteReliquat) / QteDroits);

            items[4].data[1].donnee = string.Format("{0:n0}", PaEncours);
            items[4].data[2].donnee = string.Format("{0}", QteEncours);
            if (QteEncours != 0)
                items[4].data[3].donnee = string.Format("{0:n" + CurrentUser.Params.Comportement.TailleDecimal + "}", PaEncours / QteEncours);

            if (PaDroits != 0)
                items[5].data[1].donnee = string.Format("{0:p}", PaEncours / PaDroits);
            if (QteDroits != 0)
                items[5].data[2].donnee = string.Format("{0:p}", ((decimal)QteEncours) / QteDroits);
        }

        /// <summary>
        /// Builds the detplan WHERE for one plan from the entry levels present in Element, plus a
        /// comma list of the pinned columns. Taille and Aucun never add a condition. For each other
        /// level present, an empty filter value only sets the returned flag, while a non-empty one
        /// adds an equality and a grouping column. The condition uses the static _No_EntPlan, not a
        /// parameter.
        /// </summary>
        static private bool _CalNiveauSql(ElementDeSaisie Element, out string SqlWhere, out string SqlGroup,
                                    string No_Magasin, string No_Marque, string No_Sous_Famille,
                                    string No_Categorie1, string No_Categorie2, string No_Categorie3, string No_Categorie4,
                                    string No_Niveau1, string No_Niveau2, string No_Niveau3, string No_Niveau4)
        {
            bool PasDePlan = false;

            SqlGroup = "";
            SqlWhere = string.Format("dp.no_entplan = '{0}'", _EchapperSql(_No_EntPlan));

            foreach (ElementDeSaisie item in Enum.GetValues(typeof(ElementDeSaisie)))
            {
                switch (item)
                {
                    case ElementDeSaisie.Aucun: break;
                    case ElementDeSaisie.Taille: break;
                    default:
                        // Masking Element with the level gives back that level when its flag is
                        // set, so the inner case matches; when the flag is missing the mask gives
                        // Aucun and nothing is added.
                        switch (Element & item)
                        {
                            case ElementDeSaisie.Category1:
                                // The non-short-circuit OR keeps the flag true once any level has
                                // been found empty.
                                PasDePlan = No_Categorie1 == "" | PasDePlan;
                                if (No_Categorie1 != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Categorie1));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Category2:
                                PasDePlan = No_Categorie2 == "" | PasDePlan;
                                if (No_Categorie2 != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Categorie2));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Category3:
                                PasDePlan = No_Categorie3 == "" | PasDePlan;
                                if (No_Categorie3 != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Categorie3));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Category4:
                                PasDePlan = No_Categorie4 == "" | PasDePlan;
                                if (No_Categorie4 != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Categorie4));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Magasin:
                                PasDePlan = No_Magasin == "" | PasDePlan;
                                if (No_Magasin != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Magasin));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Marque:
                                PasDePlan = No_Marque == "" | PasDePlan;
                                if (No_Marque != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Marque));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Niveau1:
                                PasDePlan = No_Niveau1 == "" | PasDePlan;
                                if (No_Niveau1 != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Niveau1));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Niveau2:
                                PasDePlan = No_Niveau2 == "" | PasDePlan;
                                if (No_Niveau2 != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Niveau2));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Niveau3:
                                PasDePlan = No_Niveau3 == "" | PasDePlan;
                                if (No_Niveau3 != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Niveau3));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Niveau4:
                                PasDePlan = No_Niveau4 == "" | PasDePlan;
                                if (No_Niveau4 != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Niveau4));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.SousFamille:
                                PasDePlan = No_Sous_Famille == "" | PasDePlan;
                                if (No_Sous_Famille != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = '{1}'", TagNInterne.Return(Element & item), _EchapperSql(No_Sous_Famille));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            // Rayon and Famille have no filter of their own: their value is looked
                            // up from the chosen sub-family through a subquery, so both need
                            // No_Sous_Famille.
                            case ElementDeSaisie.Rayon:
                                PasDePlan = No_Sous_Famille == "" | PasDePlan;
                                if (No_Sous_Famille != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = (SELECT r.{0} FROM rayon AS r LEFT JOIN famille AS f ON(f.no_rayon = r.no_rayon) LEFT JOIN sous_famille AS sf ON(sf.no_famille = f.no_famille) WHERE sf.no_sous_famille = '{1}')", TagNInterne.Return(Element & item), _EchapperSql(No_Sous_Famille));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                            case ElementDeSaisie.Famille:
                                PasDePlan = No_Sous_Famille == "" | PasDePlan;
                                if (No_Sous_Famille != "")
                                {
                                    SqlWhere += string.Format(" AND dp.{0} = (SELECT f.{0} FROM famille AS f LEFT JOIN sous_famille AS sf ON(sf.no_famille = f.no_famille) WHERE sf.no_sous_famille = '{1}')", TagNInterne.Return(Element & item), _EchapperSql(No_Sous_Famille));
                                    SqlGroup += ", " + TagNInterne.Return(Element & item);
                                }
                                break;
                        }
                        break;
                }
            }

            // Removes the leading comma and space, turning ", col1, col2" into "col1, col2".
            if (SqlGroup.Length > 0)
                SqlGroup = SqlGroup.Substring(2);

            return PasDePlan;
        }

        /// <summary>
        /// Starts the recalculation of one plan with two progress steps, checks then saving, and
        /// attaches the caller's completion handler; only the plan number is passed as context.
        /// </summary>
        static public void CalculPlan(Form Form, string No_Entplan, Traitment.TraitmentCompleteEventHandler Complete)
        {
            Traitment Calcul = new Traitment();
            Calcul.Stats.ClearSteps();
            Calcul.Stats.AddStep(new ProgressStep(LoadPack.Translate("Calculs"), LoadPack.Translate("Contrôle"), false));
            Calcul.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement"), LoadPack.Translate("Enregistrement du plan d'achats"), true));
            
            Calcul.TraitmentProc += new Traitment.TraitmentEventHandler(calculplan_TraitmentProc);
            Calcul.TraitmentComplete += Complete;

            Calcul.BeginExecute(Form, No_Entplan);
        }

        /// <summary>
        /// Recalculation procedure. It reads the header and collection dates, sums received plus
        /// transferred stock and open orders per combination of the plan's detail levels into one
        /// dictionary, turns each entry into a conditional update of detplan, sends those to the
        /// replicator, and finally starts a display reload.
        /// </summary>
        private static void calculplan_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            string No_Entplan = (string)Source.ContextDatas[0];

            SQLReader ReaderPlan = new SQLReader(string.Format("SELECT filtrexml, niveaudetail ,niveausaisie, maj, no_collection,no_collectionref FROM entplan WHERE no_entplan =  '{0}'", _EchapperSql(No_Entplan)));
            ReaderPlan.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readplan_DatasTraitment);
            ReaderPlan.Execute();
            // readplan_DatasTraitment leaves out the maj column, so indexes 3 and 4 here hold
            // no_collection and no_collectionref, and index 1 holds the detail levels used as
            // Element.
            string XMLFilter = (string)ReaderPlan.ContextReturnDatas[0];
            // The filter component converts the plan's XML filter into a condition on the aliases
            // m, c and a given by the FROM clause; an empty result becomes 1 = 1 so it can still
            // be joined with AND.
            FrontEndFilterComponent Filter = new FrontEndFilterComponent();
            Filter.FilterQuery("FROM modele AS m, critmod AS c, article AS a");
            Filter.XMLFilter = XMLFilter;
            string SqlWhere = Filter.SQLFilter;
            if (SqlWhere == "") SqlWhere = "1 = 1";
            ElementDeSaisie Element = (ElementDeSaisie)ReaderPlan.ContextReturnDatas[1];
            string No_Collection = (string)ReaderPlan.ContextReturnDatas[3];
            string No_Collectionref = (string)ReaderPlan.ContextReturnDatas[4];

            Source.Stats[0].Description = LoadPack.Translate("Contôles des collections");

            // Here the end date is the next collection's start itself and is used as an exclusive
            // bound; the reader throws if the collection is missing or has no later collection.
            SQLReader ReaderCollectionEnCours = new SQLReader(string.Format("SELECT c.date_debut, (SELECT MIN(c1.date_debut) FROM collection AS c1 WHERE c1.date_debut > c.date_debut) FROM collection AS c WHERE no_collection = '{0}'", _EchapperSql(No_Collection)));
            ReaderCollectionEnCours.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readercollection_DatasTraitment);
            ReaderCollectionEnCours.ThrowErrors = true;
            ReaderCollectionEnCours.Execute(Source);
            DateTime DateDebut = (DateTime)ReaderCollectionEnCours.ContextReturnDatas[0];
            DateTime DateFin = (DateTime)ReaderCollectionEnCours.ContextReturnDatas[1];

            // The reference collection goes through the same checks, so a missing reference
            // collection or one with no successor stops the calculation.
            SQLReader ReaderCollectionRef = new SQLReader(string.Format("SELECT c.date_debut, (SELECT MIN(c1.date_debut) FROM collection AS c1 WHERE c1.date_debut > c.date_debut) FROM collection AS c WHERE no_collection = '{0}'", _EchapperSql(No_Collectionref)));
            ReaderCollectionRef.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readercollection_DatasTraitment);
            ReaderCollectionRef.ThrowErrors = true;
            ReaderCollectionRef.Execute(Source);

            // Step 0 is given two units, matching the two CurrentNbMade increments below.
            Stats[0].Quantifiable = true;
            Stats.ChangeToStep(0, 2);

            string Colonnes = "";
            // Builds the list of grouping columns from the detail levels, each prefixed with the
            // alias of the table that holds it. Both this loop and CalculBorne walk Enum.GetValues
            // in the same order, which is what pairs NiveauxDetail[i] with Champ[i + 1] when the
            // updates are built.
            foreach (ElementDeSaisie item in Enum.GetValues(typeof(ElementDeSaisie)))
            {
                if (item != ElementDeSaisie.Aucun)
                    switch (Element & item)
                    {
                        case ElementDeSaisie.SousFamille:
                        case ElementDeSaisie.Marque:
                        case ElementDeSaisie.Category1:
                        case ElementDeSaisie.Category2:
                        case ElementDeSaisie.Category3:
                        case ElementDeSaisie.Category4:
                            Colonnes += string.Format(", m.{0}", TagNInterne.Return(Element & item)); break;
                        case ElementDeSaisie.Taille:
                        case ElementDeSaisie.Magasin:
                            Colonnes += string.Format(", a.{0}", TagNInterne.Return(Element & item)); break;
                        case ElementDeSaisie.Niveau2:
                        case ElementDeSaisie.Niveau3:
                        case ElementDeSaisie.Niveau4:
                        case ElementDeSaisie.Niveau1:
                            Colonnes += string.Format(", c.{0}", TagNInterne.Return(Element & item)); break;
                        case ElementDeSaisie.Rayon:
                        case ElementDeSaisie.Famille:
                            Colonnes += string.Format(", f.{0}", TagNInterne.Return(Element & item)); break;
                    }
            }

            Dictionary<string, DonneesPlan> Donnees = new Dictionary<string, DonneesPlan>();

            // Goods received: quantity and value are negated here and negated again by
            // newreaderstockfin_DatasTraitment. The leading constant 2 (3 in the next query) keeps
            // rows from the two UNION halves distinct, so UNION cannot merge two equal rows coming
            // from different sources.
            string SGBDStockInBis = string.Format("SELECT 2, - COALESCE(SUM(dm.qt_liv), 0), - COALESCE(SUM(dm.qt_liv * dm.pa), 0){0} ", Colonnes) +
                            "FROM detmvt AS dm LEFT JOIN ligmvt AS lm ON(lm.no_ligmvt = dm.no_ligmvt) LEFT JOIN entmvt AS em ON(em.no_entmvt = lm.no_entmvt) " +
                            "LEFT JOIN article AS a ON(dm.no_article = a.no_article) " +
                            "LEFT JOIN critmod AS c ON(c.no_critmod = a.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) " +
                            "LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = m.no_sous_famille) LEFT JOIN famille AS f ON(f.no_famille = sf.no_famille)";
            // Store movements signed by t_sens, also negated here and restored by the reader.
            string SGBDStockClotDetmvt = string.Format("SELECT 3, - COALESCE(SUM(dtc.qt_mvt * dtc.t_sens), 0), - COALESCE(SUM(dtc.qt_mvt * dtc.t_sens * dtc. paht), 0){0} ", Colonnes) +
                                "FROM mvtdet AS dtc LEFT JOIN mvtlig AS ltc ON(ltc.no_mvtlig = dtc.no_mvtlig) LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = ltc.no_mvtmagasin) LEFT JOIN mvtent AS etc ON(etc.no_mvtent = mm.no_mvtent) " +
                                "LEFT JOIN article AS a ON(dtc.no_article = a.no_article) " +
                                "LEFT JOIN critmod AS c ON(c.no_critmod = a.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) " +
                                "LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = m.no_sous_famille) LEFT JOIN famille AS f ON(f.no_famille = sf.no_famille)";

            // Open orders: ordered minus delivered minus cancelled quantity, and that quantity
            // times the purchase price.
            string SGBDCdeReste = string.Format("SELECT 8, SUM(dc.qt_cde - dc.qt_liv - dc.qt_ann), SUM((dc.qt_cde - dc.qt_liv - dc.qt_ann) * dc.pa){0} ", Colonnes) +
                            "FROM detcde AS dc LEFT JOIN ligcde AS lc ON(lc.no_ligcde = dc.no_ligcde) LEFT JOIN entcde AS ec ON(ec.no_entcde = lc.no_entcde) " +
                            "LEFT JOIN article AS a ON(dc.no_article = a.no_article) " +
                            "LEFT JOIN critmod AS c ON(c.no_critmod = a.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) " +
                            "LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = m.no_sous_famille) LEFT JOIN famille AS f ON(f.no_famille = sf.no_famille)";

            string SqlStockFin = "SELECT DISTINCT a.no_article FROM article AS a LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) LEFT JOIN collection AS co ON(co.no_collection = c.no_collection) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ";

            Stats.CurrentNbMade++;
            Stats[0].Description = LoadPack.Translate("Réception en cours");
            Stats.Invalidate();

            // Models that appear on a movement line of the plan's collection, restricted to the
            // movement types given by InstPlantAchat.SqlTypeMvt.
            string SqlCollReception = string.Format("SELECT DISTINCT l.no_critmod FROM ligmvt AS l LEFT JOIN entmvt AS e ON(e.no_entmvt = l.no_entmvt) WHERE e.no_collection = '{0}' AND {1}", _EchapperSql(No_Collection), Replication.InstPlantAchat.SqlTypeMvt("e"));

            // Articles of those models that also satisfy the plan's filter; both stock queries
            // take only these articles.
            string SGBDWhere = string.Format("{0} WHERE (c.no_critmod IN({3})) AND {2} ", SqlStockFin, StringSQL.FormatSQLDate(DateFin), SqlWhere, SqlCollReception);
            // Received goods are counted strictly after the collection start and before the next
            // collection start; the store-movement query below includes the start day.
            string SqlSGBD4Stock = string.Format("{0} WHERE a.no_article IN({1}) AND em.date_ent > '{2}' AND em.date_ent < '{3}' AND {4}", SGBDStockInBis, SGBDWhere, StringSQL.FormatSQLDate(DateDebut), StringSQL.FormatSQLDate(DateFin), Replication.InstPlantAchat.SqlTypeMvt("em"));
            string SqlSGBD5Stock = string.Format("{0} WHERE a.no_article IN({1}) AND mm.datevaleur >= '{2}' AND mm.datevaleur < '{3}'", SGBDStockClotDetmvt, SGBDWhere, StringSQL.FormatSQLDate(DateDebut), StringSQL.FormatSQLDate(DateFin));
            // Substring(2) removes the leading comma and space of the column list.
            if (Colonnes.Length > 0)
            {
                SqlSGBD4Stock += string.Format(" GROUP BY {0}", Colonnes.Substring(2));
                SqlSGBD5Stock += string.Format(" GROUP BY {0}", Colonnes.Substring(2));
            }

            SQLReader ReaderStockFin = new SQLReader(string.Format("{0} UNION {1}", SqlSGBD4Stock, SqlSGBD5Stock));
            ReaderStockFin.DatasTraitment += new SQLReader.DataTraitmentEventHandler(newreaderstockfin_DatasTraitment);
            ReaderStockFin.ThrowErrors = true;
            // Both UNION halves go through one reader, so a combination present in both adds up in
            // a single dictionary entry.
            ReaderStockFin.Execute(Source, Donnees);

            Stats.CurrentNbMade++;
            Stats[0].Description = LoadPack.Translate("Calcul des commandes de la nouvelle collection");
            Stats.Invalidate();

            // Orders are taken by the order header's collection and the plan filter only, without
            // the article subset or date range used for stock.
            string SqlSGBD = string.Format("{0} WHERE ec.no_collection = '{1}' AND {2}", 
                                SGBDCdeReste, _EchapperSql(No_Collection), SqlWhere);
            if (Colonnes.Length > 0)
            {
                SqlSGBD += string.Format(" GROUP BY {0}", Colonnes.Substring(2));
            }

            SQLReader ReaderCde = new SQLReader(SqlSGBD);
            ReaderCde.DatasTraitment += new SQLReader.DataTraitmentEventHandler(readercde_DatasTraitment);
            ReaderCde.ThrowErrors = true;
            // Orders add into the same dictionary, so a combination found only in orders keeps
            // zero stock, and one found only in stock keeps zero backlog.
            ReaderCde.Execute(Donnees);

            Instructions Requetes = new Instructions();

            List<string> Champ = new List<string>();
            string Borne = "";
            // Champ gets no_entplan followed by the level columns, and Borne gets a template whose
            // {0}, {1} and later placeholders match the Operators built below.
            CalculBorne(Champ, ref Borne, Element);

            foreach (DonneesPlan item in Donnees.Values)
            {
                Source.CancelCheck();

                // Operators[0] is the plan number; each level value takes the next slot, in the
                // same order as Champ.
                Field[] Operators = new Field[item.NiveauxDetail.Count + 1];
                Operators[0] = new Field("no_entplan", No_Entplan);
                for (int i = 0; i < item.NiveauxDetail.Count; i++)
                {
                    Operators[i + 1] = new Field(Champ[i + 1], item.NiveauxDetail[i]);
                }

                InstructionUpdateWithCondition Instruction = new InstructionUpdateWithCondition("detplan",
                        new Field[] { 
                                            new Field("qteencours", item.StockEncours),
                                            new Field("paencours", Math.Round(item.PaEncours, CurrentUser.Params.Comportement.TailleDecimal)),
                                            new Field("qterestcde", item.QteRestCde),
                                            new Field("parestcde", Math.Round(item.PaRestCde, CurrentUser.Params.Comportement.TailleDecimal))
                                            },
                        Borne,
                        Operators);

                Instruction.Erreur = false;
                Requetes.Add(Instruction);
            }

            // Step 1 counts one unit per update.
            Stats[1].Quantifiable = true;
            Stats.ChangeToStep(1, Requetes.Count);

            Instructions newRequetes = new Instructions();
            foreach (Instruction item in Requetes)
            {
                Source.CancelCheck();
                newRequetes.Add(item);

                // A batch is sent when it passes 20, so batches hold 21 updates: 50 updates go out
                // as 21, 21 and then 8 after the loop.
                if (newRequetes.Count > 20)
                {
                    RepMessage retour = SGBDM.SendToReplicateur(Source, RepPriorities.Synchro, newRequetes);
                    // A non-Ok answer throws RepException; batches already sent are not undone
                    // here.
                    if (retour.AnswerCode != RepCommon.Constantes.AnswerCodes.Ok)
                    {
                        throw new RepException(retour);
                    }

                    Source.Stats.CurrentNbMade += newRequetes.Count;
                    newRequetes.Clear();
                }
            }

            if (newRequetes.Count > 0)
            {
                Source.CancelCheck();
                RepMessage retour = SGBDM.SendToReplicateur(Source, RepPriorities.Synchro, newRequetes);
                if (retour.AnswerCode != RepCommon.Constantes.AnswerCodes.Ok)
                {
                    throw new RepException(retour);
                }

                Source.Stats.CurrentNbMade += newRequetes.Count;
                newRequetes.Clear();
            }

            // Reloads the displays with the newly saved figures.
            ResetLecture();
        }

        /// <summary>
        /// Appends a condition template and a parallel column list for one plan row. The template
        /// starts with no_entplan = '{0}' and adds one AND with the next placeholder per level set
        /// in ElementDeSaisie, so Condition must start empty. For two levels it ends with '{1}' and
        /// '{2}', and ListChamp holds three names.
        /// </summary>
        public static void CalculBorne(List<string> ListChamp, ref string Condition, ElementDeSaisie ElementDeSaisie)
        {
            int Index = 0;

            Condition += "no_entplan = '{" + Index + "}'";
            Index++;
            ListChamp.Add("no_entplan");

            foreach (ElementDeSaisie item in Enum.GetValues(typeof(ElementDeSaisie)))
            {
                if (item != ElementDeSaisie.Aucun && (ElementDeSaisie & item) != ElementDeSaisie.Aucun)
                {
                    string Champ = TagNInterne.Return(ElementDeSaisie & item);
                    Condition += string.Format(" AND {0} = '{1}'", Champ, "{" + Index + "}");
                    Index++;
                    ListChamp.Add(Champ);
                }
            }
        }

        /// <summary>
        /// Returns the header of the plan to recalculate; a missing plan raises one error and any
        /// mode other than MiseEnReception raises another, so only plans in reception mode are
        /// recalculated.
        /// </summary>
        private static void readplan_DatasTraitment(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            if (!SqlDataResult.DataReader.Read())
                throw new UEG_Exception(0x0100005E, new object[0]);

            if (SqlDataResult.DataReader.GetInt32(3) != (int)RepCommon.OpMaj.MiseEnReception)
                throw new UEG_Exception(0x01000061, new object[0]);

            // The returned array skips column 3 (maj), which is why the caller reads no_collection
            // at index 3 and no_collectionref at index 4.
            Reader.ContextReturnData = new object[] { SqlDataResult.DataReader.GetString(0), SqlDataResult.DataReader.GetInt32(1), SqlDataResult.DataReader.GetInt32(2),
                                        SqlDataResult.DataReader.GetString(4), SqlDataResult.DataReader.GetString(5)};
        }

        /// <summary>
        /// Returns the collection start and the next collection start; a missing collection raises
        /// one error, and a null value in either column raises another.
        /// </summary>
        private static void readercollection_DatasTraitment(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            if (!SqlDataResult.DataReader.Read())
                throw new UEG_Exception(0x0100005F, new object[0]);

            DateTime DateDebut = DateTime.MinValue;
            DateTime DateFin = DateTime.MinValue;

            if (!SqlDataResult.DataReader.IsDBNull(0))
                DateDebut = SqlDataResult.DataReader.GetDateTime(0);
            else
                throw new UEG_Exception(0x09000030, new object[0]);

            if (!SqlDataResult.DataReader.IsDBNull(1))
                DateFin = SqlDataResult.DataReader.GetDateTime(1);
            else
                throw new UEG_Exception(0x09000030, new object[0]);

            Reader.ContextReturnData = new object[] { DateDebut, DateFin };
            Reader.CancelCheck();
        }

        /// <summary>
        /// Adds each open-order row into the dictionary under a key made by joining its level
        /// values with hyphens, for example "A1" and "B2" give "A1-B2"; with no levels every row
        /// shares the key "". Columns 0 to 2 are the constant tag and the two sums.
        /// </summary>
        private static void readercde_DatasTraitment(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            Dictionary<string, DonneesPlan> Donnees = (Dictionary<string, DonneesPlan>)Reader.ContextDatas[0];
            DonneesPlan donnee;

            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                donnee = new DonneesPlan();
                string Cle = "";

                for (int i = 3; i < SqlDataResult.DataReader.FieldCount; i++)
                {
                    string NiveauDetail = SqlDataResult.DataReader.GetString(i);
                    donnee.NiveauxDetail.Add(NiveauDetail);

                    Cle += "-" + NiveauDetail;
                }

                if (Cle.Length > 0)
                {
                    Cle = Cle.Substring(1);
                }

                if (!Donnees.ContainsKey(Cle))
                {
                    donnee.QteRestCde = SqlDataResult.DataReader.GetInt32(1);
                    donnee.PaRestCde = SqlDataResult.DataReader.GetDecimal(2);
                    Donnees.Add(Cle, donnee);
                }
                else
                {
                    Donnees[Cle].QteRestCde += SqlDataResult.DataReader.GetInt32(1);
                    Donnees[Cle].PaRestCde += SqlDataResult.DataReader.GetDecimal(2);
                }
            }
        }

        /// <summary>
        /// Same keying as readercde_DatasTraitment, but the stock sums arrive negated from the
        /// query, so negating or subtracting them here gives positive received quantities and
        /// values.
        /// </summary>
        private static void newreaderstockfin_DatasTraitment(SQLReader Reader, SQLReaderResult SqlDataResult)
        {
            Dictionary<string, DonneesPlan> Donnees = (Dictionary<string, DonneesPlan>)Reader.ContextDatas[0];
            DonneesPlan donnee;

            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                donnee = new DonneesPlan();
                string Cle = "";

                for (int i = 3; i < SqlDataResult.DataReader.FieldCount; i++)
                {
                    string NiveauDetail = SqlDataResult.DataReader.GetString(i);
                    donnee.NiveauxDetail.Add(NiveauDetail);

                    Cle += "-" + NiveauDetail;
                }

                if (Cle.Length > 0)
                {
                    Cle = Cle.Substring(1);
                }

                if (!Donnees.ContainsKey(Cle))
                {
                    donnee.StockEncours = -SqlDataResult.DataReader.GetInt32(1);
                    donnee.PaEncours = -SqlDataResult.DataReader.GetDecimal(2);
                    Donnees.Add(Cle, donnee);
                }
                else
                {
                    Donnees[Cle].StockEncours -= SqlDataResult.DataReader.GetInt32(1);
                    Donnees[Cle].PaEncours -= SqlDataResult.DataReader.GetDecimal(2);
                }
            }
        }

        /// <summary>
        /// The host form's FormClosed is the point where this control unsubscribes and leaves the
        /// registry, so it is hooked once the control is loaded into a form.
        /// </summary>
        private void InfoPlan_Load(object sender, EventArgs e)
        {
            if (!Params.DesignMode)
            {
                this.FindForm().FormClosed += new FormClosedEventHandler(InfoPlan_FormClosed);
            }
        }

        /// <summary>
        /// Undoes the constructor's work; the IndexOf check means a second call does nothing.
        /// </summary>
        private void InfoPlan_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!Params.DesignMode)
            {
                _EvAffectation -= InfoPlan__EvAffectation;
                EvChangeDefaut -= InfoPlan_EvChangeDefaut;

                lock (_Mutex)
                {
                    if (_ListeControlInfo.IndexOf(this) >= 0)
                    {
                        _ListeControlInfo.Remove(this);
                    }
                }
            }
        }
    }
}
