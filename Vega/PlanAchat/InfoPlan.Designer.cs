namespace PlanAchat
{
    partial class InfoPlan
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bListDonnee = new Listes.BListView();
            this.bStat = new Listes.BColumnHeader();
            this.bPa = new Listes.BColumnHeader();
            this.bQte = new Listes.BColumnHeader();
            this.bPaMoy = new Listes.BColumnHeader();
            this.bStyle1 = new Listes.BStyle();
            this.bStyle2 = new Listes.BStyle();
            this.bStyle3 = new Listes.BStyle();
            this.bStyle4 = new Listes.BStyle();
            this.bStyle5 = new Listes.BStyle();
            this.vSplitContainer1 = new VegaControl.VSplitContainer();
            this.statGraph1 = new GraphStat.Statistique();
            this.frontPlan = new ExtractionWindow.FrontEndFilterComponent(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).BeginInit();
            this.vSplitContainer1.Panel1.SuspendLayout();
            this.vSplitContainer1.Panel2.SuspendLayout();
            this.vSplitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bListDonnee
            // 
            this.bListDonnee.AllowDrop = true;
            this.bListDonnee.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.bListDonnee.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.bListDonnee.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.bListDonnee.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.bListDonnee.ColorGrille = System.Drawing.Color.LightGray;
            this.bListDonnee.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.bListDonnee.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.bListDonnee.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.bListDonnee.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.bListDonnee.Columns.AddRange(new Listes.BColumnHeader[] {
                this.bStat,
                this.bPa,
                this.bQte,
                this.bPaMoy});
            this.bListDonnee.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bListDonnee.FenetrePop = false;
            this.bListDonnee.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.bListDonnee.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.bListDonnee.HeaderCliquable = false;
            this.bListDonnee.Location = new System.Drawing.Point(0, 0);
            this.bListDonnee.Metro = false;
            this.bListDonnee.Name = "bListDonnee";
            this.bListDonnee.Size = new System.Drawing.Size(667, 182);
            this.bListDonnee.StyleCase.AddRange(new Listes.BStyle[] {
                this.bStyle1,
                this.bStyle2,
                this.bStyle3,
                this.bStyle4,
                this.bStyle5});
            this.bListDonnee.TabIndex = 1;
            this.bListDonnee.TailleHeader = 20;
            this.bListDonnee.Tailleligne = 18;
            this.bListDonnee.TailleSupHeader = 20;
            this.bListDonnee.Text = "bListView2";
            this.bListDonnee.TreeColumn = null;
            // 
            // bStat
            // 
            this.bStat.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStat.ColForeColor = System.Drawing.Color.Black;
            this.bStat.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStat.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStat.IconPackImg = null;
            this.bStat.ListView = this.bListDonnee;
            this.bStat.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bStat.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStat.Text = "Statistiques";
            this.bStat.Width = 120;
            // 
            // bPa
            // 
            this.bPa.ColAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bPa.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPa.ColForeColor = System.Drawing.Color.Black;
            this.bPa.ColonneEdit = true;
            this.bPa.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPa.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bPa.FormatChamp = RepCommon.ColumnCasing.NUMERIQUE_DECIMAL;
            this.bPa.IconPackImg = null;
            this.bPa.InfoToolTip = "Total du prix d\'achat";
            this.bPa.ListView = this.bListDonnee;
            this.bPa.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bPa.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPa.Text = "Prix d\'achat";
            this.bPa.TypeSaisie = ((byte)(1));
            this.bPa.Width = 90;
            // 
            // bQte
            // 
            this.bQte.ColAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bQte.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bQte.ColForeColor = System.Drawing.Color.Black;
            this.bQte.ColonneEdit = true;
            this.bQte.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bQte.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bQte.FormatChamp = RepCommon.ColumnCasing.NUMERIQUE_DECIMAL;
            this.bQte.IconPackImg = null;
            this.bQte.ListView = this.bListDonnee;
            this.bQte.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bQte.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bQte.Text = "Quantités";
            this.bQte.TypeSaisie = ((byte)(1));
            this.bQte.Width = 90;
            // 
            // bPaMoy
            // 
            this.bPaMoy.ColAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bPaMoy.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPaMoy.ColForeColor = System.Drawing.Color.Black;
            this.bPaMoy.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPaMoy.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bPaMoy.FormatChamp = RepCommon.ColumnCasing.NUMERIQUE_DECIMAL;
            this.bPaMoy.IconPackImg = null;
            this.bPaMoy.InfoToolTip = "Prix d\'achat moyen";
            this.bPaMoy.ListView = this.bListDonnee;
            this.bPaMoy.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bPaMoy.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPaMoy.Text = "PA Moyen";
            this.bPaMoy.Width = 90;
            // 
            // bStyle1
            // 
            this.bStyle1.BackColor = System.Drawing.Color.White;
            this.bStyle1.CadreColor = System.Drawing.Color.Black;
            this.bStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle1.IconPackImg = null;
            this.bStyle1.IconSize = 32;
            this.bStyle1.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle1.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle1.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle2
            // 
            this.bStyle2.BackColor = System.Drawing.Color.White;
            this.bStyle2.Bordure = System.Windows.Forms.AnchorStyles.Bottom;
            this.bStyle2.CadreColor = System.Drawing.Color.Silver;
            this.bStyle2.EcritureStyleDefaut = false;
            this.bStyle2.FixFont = true;
            this.bStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle2.IconPackImg = null;
            this.bStyle2.IconSize = 32;
            this.bStyle2.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle2.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle2.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle3
            // 
            this.bStyle3.BackColor = System.Drawing.Color.White;
            this.bStyle3.Bordure = System.Windows.Forms.AnchorStyles.Bottom;
            this.bStyle3.CadreColor = System.Drawing.Color.Silver;
            this.bStyle3.EcritureStyleDefaut = false;
            this.bStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle3.ForeColor = System.Drawing.Color.RoyalBlue;
            this.bStyle3.IconPackImg = null;
            this.bStyle3.IconSize = 32;
            this.bStyle3.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle3.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle3.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle4
            // 
            this.bStyle4.BackColor = System.Drawing.Color.White;
            this.bStyle4.CadreColor = System.Drawing.Color.Black;
            this.bStyle4.EcritureStyleDefaut = false;
            this.bStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle4.ForeColor = System.Drawing.Color.RoyalBlue;
            this.bStyle4.IconPackImg = null;
            this.bStyle4.IconSize = 32;
            this.bStyle4.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle4.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle4.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // bStyle5
            // 
            this.bStyle5.BackColor = System.Drawing.Color.White;
            this.bStyle5.CadreColor = System.Drawing.Color.Black;
            this.bStyle5.EcritureStyleDefaut = false;
            this.bStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle5.ForeColor = System.Drawing.Color.Brown;
            this.bStyle5.IconPackImg = null;
            this.bStyle5.IconSize = 32;
            this.bStyle5.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle5.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle5.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // vSplitContainer1
            // 
            this.vSplitContainer1.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vSplitContainer1.Location = new System.Drawing.Point(0, 0);
            this.vSplitContainer1.Name = "vSplitContainer1";
            // 
            // vSplitContainer1.Panel1
            // 
            this.vSplitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Panel1.Controls.Add(this.bListDonnee);
            // 
            // vSplitContainer1.Panel2
            // 
            this.vSplitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainer1.Panel2.Controls.Add(this.statGraph1);
            this.vSplitContainer1.Panel2Collapsed = true;
            this.vSplitContainer1.Size = new System.Drawing.Size(667, 182);
            this.vSplitContainer1.SplitterDistance = 400;
            this.vSplitContainer1.TabIndex = 2;
            this.vSplitContainer1.TabStop = false;
            // 
            // statGraph1
            // 
            this.statGraph1.BackColor = System.Drawing.SystemColors.Control;
            this.statGraph1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statGraph1.Location = new System.Drawing.Point(0, 0);
            this.statGraph1.Name = "statGraph1";
            this.statGraph1.Size = new System.Drawing.Size(96, 100);
            this.statGraph1.TabIndex = 1;
            // 
            // frontPlan
            // 
            this.frontPlan.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.Exclude;
            this.frontPlan.Name_OwnedFilter = "";
            this.frontPlan.No_OwnedFilter = "";
            this.frontPlan.XMLFilter = "";
            // 
            // InfoPlan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vSplitContainer1);
            this.Name = "InfoPlan";
            this.Size = new System.Drawing.Size(667, 182);
            this.Load += new System.EventHandler(this.InfoPlan_Load);
            this.vSplitContainer1.Panel1.ResumeLayout(false);
            this.vSplitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).EndInit();
            this.vSplitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Listes.BListView bListDonnee;
        private Listes.BColumnHeader bStat;
        private Listes.BColumnHeader bPa;
        private Listes.BColumnHeader bQte;
        private Listes.BColumnHeader bPaMoy;
        private Listes.BStyle bStyle1;
        private Listes.BStyle bStyle2;
        private Listes.BStyle bStyle3;
        private Listes.BStyle bStyle4;
        private Listes.BStyle bStyle5;
        private VegaControl.VSplitContainer vSplitContainer1;
        private GraphStat.Statistique statGraph1;
        private ExtractionWindow.FrontEndFilterComponent frontPlan;
    }
}
