/*
 * A purchase-plan list window built on ManagingWindow: the browse control reads entplan joined
 * twice to collection, and IconMaj gives each row a style from its maj column and from whether it
 * is the current default plan. The user can open the selected plan in SaisiePLan or make it the
 * default. Making it the default sends a Params_Profil update to the replicator inside a
 * background Traitment, and only on success updates InfoPlan.PlanAchatDefaut, calls
 * OnEvChangeDefaut and rebuilds the list. PlugInfos registers the window as a plugin and loads the
 * stored default when parameters are applied.
 */
using System;
using System.ComponentModel;

using Templates;
using Browse;
using Listes;
using DesignProgress;
using RepGestionBase;
using LienSGBDM;
using TemplateObjet;
using VegaControl;
using Replication = RepGestionBase.Replication;
using ParamsControl = TemplateObjet.ParamsControl;

namespace PlanAchat
{
	public class PlanDAchat : ManagingWindow
	{
		VMenuItem _MenuDefaut;
		IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private AvSaisie.ReActivation reActivation1;
		private VButton vButton1;
		private Listes.BStyle bStyle1;
		private Listes.BStyle bStyle2;
		private Listes.BStyle bStyle3;
		private Listes.BStyle bStyle4;
		private Listes.BStyle bStyle5;
		private Listes.BStyle bStyle6;
		private VButton vDefaut;
		private BrowseColumnHeader bLibelle;
		private BrowseColumnHeader bCollection;
		private BrowseColumnHeader bCollectionRef;
		/// <summary>
		/// Cached ordinal of the maj column, where -1 means not yet looked up; it is resolved on
		/// the first row and reused for every later row and rebuild.
		/// </summary>
		private int _Pos = -1;

		public PlanDAchat()
			:base()
		{
			InitializeComponent();
			Browse.AutoFormat.ForceFormat(bCollection, FormatHeaderType.BIG_DIGIT, new string[] { "c" });
			// Images are appended in a fixed order (EnAttente, MiseJourErr, MiseJourOK) because
			// the BStyle ImageIndex values 0 to 2 refer to these positions.
			this.imageList1.Images.Add(LoadResources.LoadPack.Images("EnAttente"));

			this.imageList1.Images.Add(LoadResources.LoadPack.Images("MiseJourErr"));

			this.imageList1.Images.Add(LoadResources.LoadPack.Images("MiseJourOK"));
			bLibelle.InfoToolTip = LoadResources.LoadPack.Translate("?IMG<MiseJourOK> Plans d'achats Ok !\n?IMG<EnAttente> Brouillons\n?IMG<MiseJourErr> Plans d'achats indisponibles pour le moment");
			// IconMaj is called by the browse for each row read while the list is built.
			browse.procGT = new PTransformeGT(this.IconMaj);

			_MenuDefaut = new VMenuItem(LoadResources.LoadPack.Translate("Plan par défaut"));
			_MenuDefaut.Click += new EventHandler(_MenuDefaut_Click);
			browse.MBrowse.Popup += new EventHandler(MBrowse_Popup);
		}
		public override void UpdateIU(UserConfort UserConfort)
		{
			if (Parametre.Params.DesignMode)	return;
			base.UpdateIU(UserConfort);
			// Styles 4 to 6 take the theme colour in place of the RoyalBlue set at design time;
			// nothing is changed in design mode.
			this.bStyle4.ForeColor		= Parametre.CurrentUser.Params.Theme.ParamsCouleurImportant3;
			this.bStyle5.ForeColor		= Parametre.CurrentUser.Params.Theme.ParamsCouleurImportant3;
			this.bStyle6.ForeColor		= Parametre.CurrentUser.Params.Theme.ParamsCouleurImportant3;
		}
		private void MBrowse_Popup(object sender, System.EventArgs e)
		{
			if (browse.Items.Count == 0)
			{
				_MenuDefaut.Enabled = false;
			}
			else
			{
				_MenuDefaut.Enabled = true;
			}
		}
		void _MenuDefaut_Click(object sender, EventArgs e)
		{
			vDefaut.PerformClick();
		}

		/// <summary>
		/// Non-default plans get Apparence 2, 3 or 4 and the default plan gets the same choice
		/// shifted by three, so maj -1 on the default plan gives 6, and MiseEnReception on another
		/// plan gives 4.
		/// </summary>
		private void IconMaj(System.Data.IDataReader Reader, int l, BrowseColumnHeader[] TmpTableColAdd, BListViewItemCollection items, BListViewItem Item)
		{
			// The row just added for this reader record is the last one in the collection.
			BListViewItem it = items[items.Count - 1];

			if (_Pos == -1) _Pos = Reader.GetOrdinal("maj");

			int val = Reader.GetInt32(_Pos);

			// The data slot past the visible columns holds the row's reference value, which is
			// compared as a string with the stored default reference.
			if (Convert.ToString(it.data[browse.Columns.Count].donnee) != InfoPlan.PlanAchatDefaut)
			{
				switch (val)
				{
					case -1: it.data[0].Apparence = 3; break;
					case (int)RepCommon.OpMaj.MiseEnReception: it.data[0].Apparence = 4; break;
					default: it.data[0].Apparence = 2; break;
				}
			}
			else
			{
				switch (val)
				{
					case -1: it.data[0].Apparence = 6; break;
					case (int)RepCommon.OpMaj.MiseEnReception: it.data[0].Apparence = 7; break;
					default: it.data[0].Apparence = 5; break;
				}
			}
		}

		private void vButton1_Click(object sender, EventArgs e)
		{
			if (browse.SelectValide() == true)
			{
				SaisiePLan aPlan = new SaisiePLan((string)browse.ChampDeReference);
				aPlan.ShowOwned(this);
			}
		}

		private void vDefaut_Click(object sender, EventArgs e)
		{
			// Does nothing without a valid selection or when the selection is already the default.
			if ((browse.SelectValide() == true) && (InfoPlan.PlanAchatDefaut != (string)browse.ChampDeReference))
			{
				// Inserts or updates the current profile's PlanAchatDefaut entry; this key string
				// matches PlugInfos.PlanDefaut.
				Replication.Instruction aInst = new Replication.InstInsToUpdate("Params_Profil", new Replication.Field[3] { new Replication.Field("no_profil", Parametre.CurrentUser.Params.No_Profil), new Replication.Field("Params_Key", "PlanAchatDefaut"), new Replication.Field("Params_Value", browse.ChampDeReference) });
				Traitment Treatment = new Traitment();
				Treatment.TraitmentProc += new Traitment.TraitmentEventHandler(enregistredefaut_TraitmentProc);
				Treatment.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(enregistredefaut_TraitmentComplete);
				// ContextDatas[0] is the instruction and [1] the chosen reference; both handlers
				// read them by these positions.
				Treatment.BeginExecute(this, new object[] { aInst, browse.ChampDeReference });
			}
		}

		void enregistredefaut_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
		{
			// On failure, the local default and the list are left as they were.
			if (Error == null)
			{
				InfoPlan.PlanAchatDefaut = (string)Source.ContextDatas[1];
				InfoPlan.OnEvChangeDefaut();
				browse.GeneListe();
			}
		}
		void enregistredefaut_TraitmentProc(Traitment Source, ProgressStats Stats)
		{

			// A reply other than REPERR_OK is thrown as RepException, which reaches the completion
			// handler as Error.
			RepClient.RepMessage aMsg = SGBDM.SendToReplicateur(Source, RepCommon.Constantes.RepPriorities.REQUETE_UTILISATEUR, (Replication.Instruction)Source.ContextDatas[0]);
			if (aMsg.AnswerCode != RepCommon.Constantes.RepErrors.REPERR_OK)
				throw (new RepException(aMsg));
		}

		private void browse_ApresConstructionListe(object sender, EventBrowseArgs e)
		{
			// Both buttons are usable only when the rebuilt list has rows.
			if (browse.Items.Count == 0)
			{
				vDefaut.Enabled = false;
				vButton1.Enabled = false;
			}
			else
			{
				vDefaut.Enabled = true;
				vButton1.Enabled = true;
			}
		}

		private void PlanDAchat_Shown(object sender, EventArgs e)
		{
			// The menu item is added when the window is shown and moved to the top of the popup
			// menu.
			browse.MBrowse.MenuItems.Add(_MenuDefaut);
			_MenuDefaut.Index = 0;
		}

		#region Code généré par le Concepteur de composants
		/// <summary>
		/// Libère les ressources utilisées.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.bLibelle = new Browse.BrowseColumnHeader();
            this.bCollection = new Browse.BrowseColumnHeader();
            this.bCollectionRef = new Browse.BrowseColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.reActivation1 = new AvSaisie.ReActivation();
            this.vButton1 = new VegaControl.VButton();
            this.bStyle1 = new Listes.BStyle();
            this.bStyle2 = new Listes.BStyle();
            this.bStyle3 = new Listes.BStyle();
            this.bStyle4 = new Listes.BStyle();
            this.bStyle5 = new Listes.BStyle();
            this.bStyle6 = new Listes.BStyle();
            this.vDefaut = new VegaControl.VButton();
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).BeginInit();
            this.vTabControl.SuspendLayout();
            this.vTabPageMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // vSeparator1
            // 
            this.vSeparator1.Size = new System.Drawing.Size(525, 16);
            this.vToolTip.SetToolTip(this.vSeparator1, "");
            // 
            // vSeparator2
            // 
            this.vSeparator2.Size = new System.Drawing.Size(581, 16);
            this.vToolTip.SetToolTip(this.vSeparator2, "");
            // 
            // vLabelTxt
            // 
            this.vLabelTxt.Size = new System.Drawing.Size(517, 40);
            this.vLabelTxt.Text = "Les plans d\'achats permettent d\'établir et de contrôler vos achats tout le long d" +
    "e l\'année";
            this.vToolTip.SetToolTip(this.vLabelTxt, "");
            // 
            // vButtonClose
            // 
            this.vButtonClose.Location = new System.Drawing.Point(514, 249);
            this.vToolTip.SetToolTip(this.vButtonClose, "Ferme la fenêtre");
            // 
            // vButtonSelect
            // 
            this.vButtonSelect.Location = new System.Drawing.Point(417, 249);
            this.vToolTip.SetToolTip(this.vButtonSelect, "Sélectionne l\'élément");
            // 
            // vButtonCreate
            // 
            this.vToolTip.SetToolTip(this.vButtonCreate, "Crée un nouvel enregistrement");
            // 
            // vButtonModify
            // 
            this.vToolTip.SetToolTip(this.vButtonModify, "Modifie l\'enregistrement actuellement sélectionné");
            // 
            // vButtonDelete
            // 
            this.vToolTip.SetToolTip(this.vButtonDelete, "Supprime l\'enregistrement actuellement sélectionné");
            // 
            // vPictureBox
            // 
            this.vPictureBox.ImageFromIconPack = "planachat";
            this.vToolTip.SetToolTip(this.vPictureBox, "");
            // 
            // vTabControl
            // 
            this.vTabControl.Size = new System.Drawing.Size(581, 177);
            this.vToolTip.SetToolTip(this.vTabControl, "");
            // 
            // vTabPageMain
            // 
            this.vTabPageMain.Size = new System.Drawing.Size(573, 151);
            this.vToolTip.SetToolTip(this.vTabPageMain, "");
            // 
            // browse
            // 
            this.browse.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bLibelle,
            this.bCollection,
            this.bCollectionRef});
            this.browse.SmallImageList = this.imageList1;
            this.browse.SqlAddColSelect = "e.maj";
            this.browse.SqlAddTable = "entplan AS e LEFT JOIN collection AS c ON(e.no_collection = c.no_collection) LEFT " +
    "JOIN collection AS cr ON(e.no_collectionref = cr.no_collection)";
            this.browse.SqlChampDeReference = "no_entplan";
            this.browse.GuidBrowse = "{9199CEA0-D5C9-42BE-B72D-284048395E81}";
            this.browse.Size = new System.Drawing.Size(573, 151);
            this.browse.StyleCase.AddRange(new Listes.BStyle[] {
            this.bStyle1,
            this.bStyle2,
            this.bStyle3,
            this.bStyle4,
            this.bStyle5,
            this.bStyle6});
            this.browse.TailleHeader = 20;
            this.browse.Tailleligne = 18;
            this.browse.TailleSupHeader = 20;
            this.vToolTip.SetToolTip(this.browse, "");
            this.browse.TypeFormSaisie = "PlanAchat.ParamPlanAchat, PlanAchat";
            this.browse.ApresConstructionListe += new Listes.EventBrowse(this.browse_ApresConstructionListe);
            // 
            // bLibelle
            // 
            this.bLibelle.ChampSQL = "e.libelle";
            this.bLibelle.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelle.ColForeColor = System.Drawing.Color.Black;
            this.bLibelle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bLibelle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bLibelle.IconPackImg = null;
            this.bLibelle.ListView = this.browse;
            this.bLibelle.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bLibelle.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelle.Text = "Libellé";
            this.bLibelle.Width = 120;
            // 
            // bCollection
            // 
            this.bCollection.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCollection.ColForeColor = System.Drawing.Color.Black;
            this.bCollection.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bCollection.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCollection.IconPackImg = null;
            this.bCollection.ListView = this.browse;
            this.bCollection.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCollection.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCollection.Width = 90;
            // 
            // bCollectionRef
            // 
            this.bCollectionRef.ChampSQL = "cr.libelle";
            this.bCollectionRef.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCollectionRef.ColForeColor = System.Drawing.Color.Black;
            this.bCollectionRef.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bCollectionRef.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCollectionRef.IconPackImg = null;
            this.bCollectionRef.ListView = this.browse;
            this.bCollectionRef.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCollectionRef.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCollectionRef.Text = "Collection de référence";
            this.bCollectionRef.Width = 90;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(32, 30);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // reActivation1
            // 
            this.reActivation1.Champ = "maj";
            this.reActivation1.Liste = this.browse;
            this.reActivation1.Table = "entplan";
            // 
            // vButton1
            // 
            this.vButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vButton1.IconSize = 32;
            this.vButton1.ImageFromIconPack = null;
            this.vButton1.Location = new System.Drawing.Point(257, 249);
            this.vButton1.MultiLineLabel = true;
            this.vButton1.Name = "vButton1";
            this.vButton1.Size = new System.Drawing.Size(75, 23);
            this.vButton1.TabIndex = 6010;
            this.vButton1.Text = "&Plan d\'achat";
            this.vToolTip.SetToolTip(this.vButton1, "");
            this.vButton1.UseVisualStyleBackColor = true;
            this.vButton1.Click += new System.EventHandler(this.vButton1_Click);
            // 
            // bStyle1
            // 
            this.bStyle1.BackColor = System.Drawing.Color.White;
            this.bStyle1.CadreColor = System.Drawing.Color.Black;
            this.bStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle1.IconPackImg = null;
            this.bStyle1.IconSize = 32;
            this.bStyle1.ImageIndex = 0;
            this.bStyle1.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle1.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle1.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle2
            // 
            this.bStyle2.BackColor = System.Drawing.Color.White;
            this.bStyle2.CadreColor = System.Drawing.Color.Black;
            this.bStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle2.IconPackImg = null;
            this.bStyle2.IconSize = 32;
            this.bStyle2.ImageIndex = 1;
            this.bStyle2.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle2.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle2.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle3
            // 
            this.bStyle3.BackColor = System.Drawing.Color.White;
            this.bStyle3.CadreColor = System.Drawing.Color.Black;
            this.bStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle3.IconPackImg = null;
            this.bStyle3.IconSize = 32;
            this.bStyle3.ImageIndex = 2;
            this.bStyle3.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle3.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle3.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle4
            // 
            this.bStyle4.BackColor = System.Drawing.Color.White;
            this.bStyle4.CadreColor = System.Drawing.Color.Black;
            this.bStyle4.EcritureStyleDefaut = false;
            this.bStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle4.ForeColor = System.Drawing.Color.RoyalBlue;
            this.bStyle4.IconPackImg = null;
            this.bStyle4.IconSize = 32;
            this.bStyle4.ImageIndex = 0;
            this.bStyle4.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle4.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle4.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle5
            // 
            this.bStyle5.BackColor = System.Drawing.Color.White;
            this.bStyle5.CadreColor = System.Drawing.Color.Black;
            this.bStyle5.EcritureStyleDefaut = false;
            this.bStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle5.ForeColor = System.Drawing.Color.RoyalBlue;
            this.bStyle5.IconPackImg = null;
            this.bStyle5.IconSize = 32;
            this.bStyle5.ImageIndex = 1;
            this.bStyle5.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle5.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle5.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle6
            // 
            this.bStyle6.BackColor = System.Drawing.Color.White;
            this.bStyle6.CadreColor = System.Drawing.Color.Black;
            this.bStyle6.EcritureStyleDefaut = false;
            this.bStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle6.ForeColor = System.Drawing.Color.RoyalBlue;
            this.bStyle6.IconPackImg = null;
            this.bStyle6.IconSize = 32;
            this.bStyle6.ImageIndex = 2;
            this.bStyle6.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle6.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bStyle6.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // vDefaut
            // 
            this.vDefaut.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vDefaut.IconSize = 32;
            this.vDefaut.ImageFromIconPack = null;
            this.vDefaut.Location = new System.Drawing.Point(338, 249);
            this.vDefaut.MultiLineLabel = true;
            this.vDefaut.Name = "vDefaut";
            this.vDefaut.Size = new System.Drawing.Size(75, 23);
            this.vDefaut.TabIndex = 6011;
            this.vDefaut.Text = "&Défaut";
            this.vToolTip.SetToolTip(this.vDefaut, "Définit le plan d\'achats sélectionné comme plan par défaut ");
            this.vDefaut.UseVisualStyleBackColor = true;
            this.vDefaut.Click += new System.EventHandler(this.vDefaut_Click);
            // 
            // PlanDAchat
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(605, 288);
            this.Controls.Add(this.vButton1);
            this.Controls.Add(this.vDefaut);
            this.Intro = "Les plans d\'achats permettent d\'établir et de contrôler vos achats tout le long d" +
    "e l\'année";
            this.MinimumSize = new System.Drawing.Size(613, 322);
            this.Name = "PlanDAchat";
            this.Picture = "planachat";
            this.Rights = IOLicence.CSTRights.Achats_PlanDachats;
            this.Text = "Plans d\'Achats";
            this.vToolTip.SetToolTip(this, "");
            this.Shown += new System.EventHandler(this.PlanDAchat_Shown);
            this.Controls.SetChildIndex(this.vDefaut, 0);
            this.Controls.SetChildIndex(this.vButton1, 0);
            this.Controls.SetChildIndex(this.vSeparator2, 0);
            this.Controls.SetChildIndex(this.vButtonClose, 0);
            this.Controls.SetChildIndex(this.vButtonSelect, 0);
            this.Controls.SetChildIndex(this.vButtonCreate, 0);
            this.Controls.SetChildIndex(this.vButtonModify, 0);
            this.Controls.SetChildIndex(this.vButtonDelete, 0);
            this.Controls.SetChildIndex(this.vLabelTxt, 0);
            this.Controls.SetChildIndex(this.vPictureBox, 0);
            this.Controls.SetChildIndex(this.vSeparator1, 0);
            this.Controls.SetChildIndex(this.vTabControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).EndInit();
            this.vTabControl.ResumeLayout(false);
            this.vTabPageMain.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}

	public class PlugInfos : PlugIns.Plugin
	{
		internal const string PlanDefaut = "PlanAchatDefaut";

		protected override string GetName()
		{
			return "Plan d'achats";
		}
		protected override int GetPriority()
		{
			return 150;
		}
		protected override PlugIns.PluginEntry[] GetEntries()
		{
			return new PlugIns.PluginEntry[] { new PlugIns.VFormPluginEntry("planachat", "&Achats|&Plans d'achats", "PlanDAchat", typeof(PlanDAchat), new IOLicence.CSTRights[] { IOLicence.CSTRights.Achats_PlanDachats }) };
		}
		public override void SetParamsList(ParamsControl.ParamsSet Params)
		{
			base.SetParamsList(Params);
			// Stored per profile as a string with an empty default, under the same key that
			// vDefaut_Click writes.
			Params.AddParam(new ParamsControl.Param("OptionsGeneralesSaisies", PlanDefaut, LoadResources.LoadPack.Translate("Plan d'achats en cours"), ParamsControl.ParamType.PARAM_STRING, "",
			ParamsControl.ParamLocation.PROFILE, LoadResources.LoadPack.Translate("Indiquez ici le plans d'achats en cours")));
		}
		public override void ApplyParams(ParamsControl.IParamsValues ParamsValues)
		{
			// Sets the shared default reference that IconMaj and vDefaut_Click compare against.
			InfoPlan.PlanAchatDefaut = ParamsValues.GetString(PlanDefaut);
		}
	}
}
