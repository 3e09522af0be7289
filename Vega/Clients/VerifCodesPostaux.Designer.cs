namespace Clients
{
    partial class VerifCodesPostaux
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

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.vButtonTemplateClose = new VegaControl.Templates.VButtonTemplate();
            this.vButtonTemplateSelect = new VegaControl.Templates.VButtonTemplate();
            this.browseCheckCP = new Browse.Browse();
            this.browseColumnHeader1 = new Browse.BrowseColumnHeader();
            this.browseColumnHeader2 = new Browse.BrowseColumnHeader();
            this.SuspendLayout();
            // 
            // vButtonTemplateClose
            // 
            this.vButtonTemplateClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonTemplateClose.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Close;
            this.vButtonTemplateClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.vButtonTemplateClose.IconSize = 32;
            this.vButtonTemplateClose.Image = null;
            this.vButtonTemplateClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonTemplateClose.ImageFromIconPack = "Fermer";
            this.vButtonTemplateClose.Location = new System.Drawing.Point(275, 131);
            this.vButtonTemplateClose.MultiLineLabel = true;
            this.vButtonTemplateClose.Name = "vButtonTemplateClose";
            this.vButtonTemplateClose.Size = new System.Drawing.Size(75, 23);
            this.vButtonTemplateClose.TabIndex = 4;
            this.vButtonTemplateClose.Text = "&Fermer";
            this.vToolTip.SetToolTip(this.vButtonTemplateClose, "Ferme la fenêtre");
            this.vButtonTemplateClose.UseVisualStyleBackColor = true;
            // 
            // vButtonTemplateSelect
            // 
            this.vButtonTemplateSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonTemplateSelect.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Validate;
            this.vButtonTemplateSelect.IconSize = 32;
            this.vButtonTemplateSelect.Image = null;
            this.vButtonTemplateSelect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonTemplateSelect.ImageFromIconPack = "Ok";
            this.vButtonTemplateSelect.Location = new System.Drawing.Point(178, 131);
            this.vButtonTemplateSelect.MultiLineLabel = true;
            this.vButtonTemplateSelect.Name = "vButtonTemplateSelect";
            this.vButtonTemplateSelect.Size = new System.Drawing.Size(91, 23);
            this.vButtonTemplateSelect.TabIndex = 3;
            this.vButtonTemplateSelect.Text = "Sé&lectionner";
            this.vToolTip.SetToolTip(this.vButtonTemplateSelect, "Sélectionne l\'élément");
            this.vButtonTemplateSelect.UseVisualStyleBackColor = true;
            this.vButtonTemplateSelect.Click += new System.EventHandler(this.vButtonTemplateSelect_Click);
            // 
            // browseCheckCP
            // 
            this.browseCheckCP.AllowDrop = true;
            this.browseCheckCP.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.browseCheckCP.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.browseCheckCP.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.browseCheckCP.BCreer = null;
            this.browseCheckCP.BLien = null;
            this.browseCheckCP.BModifier = null;
            this.browseCheckCP.BSelect = this.vButtonTemplateSelect;
            this.browseCheckCP.BSupprimer = null;
            this.browseCheckCP.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.browseCheckCP.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.browseCheckCP.ColorGrille = System.Drawing.Color.LightGray;
            this.browseCheckCP.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
            this.browseCheckCP.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.browseCheckCP.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
            this.browseCheckCP.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.browseCheckCP.Columns.AddRange(new Listes.BColumnHeader[] {
            this.browseColumnHeader1,
            this.browseColumnHeader2});
            this.browseCheckCP.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.browseCheckCP.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.browseCheckCP.LinkedTabForms = null;
            this.browseCheckCP.Location = new System.Drawing.Point(12, 12);
            this.browseCheckCP.Name = "browseCheckCP";
            this.browseCheckCP.Size = new System.Drawing.Size(338, 113);
            this.browseCheckCP.SqlAddTable = "code_postal";
            this.browseCheckCP.SqlChampDeReference = "no_code_postal";
            this.browseCheckCP.GuidBrowse = "{875F9CCA-E738-43A8-9825-11F0363421DF}";
            this.browseCheckCP.SQLLien = "";
            this.browseCheckCP.SupportLocalization = false;
            this.browseCheckCP.TabIndex = 0;
            this.browseCheckCP.TailleHeader = 20;
            this.browseCheckCP.Tailleligne = 18;
            this.browseCheckCP.Text = "browseCheckCP";
            this.vToolTip.SetToolTip(this.browseCheckCP, "");
            this.browseCheckCP.TreeColumn = null;
            this.browseCheckCP.TypeFormSaisie = "";
            // 
            // browseColumnHeader1
            // 
            this.browseColumnHeader1.ChampSQL = "code_poste";
            this.browseColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader1.IconPackImg = null;
            this.browseColumnHeader1.ListView = this.browseCheckCP;
            this.browseColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader1.PosIndex = 0;
            this.browseColumnHeader1.Text = "Code postal";
            this.browseColumnHeader1.Width = 90;
            // 
            // browseColumnHeader2
            // 
            this.browseColumnHeader2.ChampSQL = "ville";
            this.browseColumnHeader2.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader2.IconPackImg = null;
            this.browseColumnHeader2.ListView = this.browseCheckCP;
            this.browseColumnHeader2.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader2.PosIndex = 1;
            this.browseColumnHeader2.Text = "Ville";
            this.browseColumnHeader2.Width = 200;
            // 
            // VerifCodesPostaux
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(362, 166);
            this.Controls.Add(this.vButtonTemplateClose);
            this.Controls.Add(this.vButtonTemplateSelect);
            this.Controls.Add(this.browseCheckCP);
            this.MinimumSize = new System.Drawing.Size(370, 200);
            this.Name = "VerifCodesPostaux";
            this.Text = "Sélection code postal / ville";
            this.vToolTip.SetToolTip(this, "");
            this.ResumeLayout(false);

        }

        #endregion

        private Browse.Browse browseCheckCP;
        private VegaControl.Templates.VButtonTemplate vButtonTemplateClose;
        private VegaControl.Templates.VButtonTemplate vButtonTemplateSelect;
        private Browse.BrowseColumnHeader browseColumnHeader1;
        private Browse.BrowseColumnHeader browseColumnHeader2;
    }
}
