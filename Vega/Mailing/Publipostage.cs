/*
 * Sets up a three-step editor for a mailing campaign: client selection (with the client list
 * nested under it), voucher creation, and message writing, added in that order before being passed
 * to SetBlockParametre. Two event handlers supply the MetierMailing object: a new empty one on
 * direct creation, or one loaded by reference number when an existing campaign is opened.
 */
namespace Mailing
{
    using LoadResources;
    using norteRo.Metier.Client;
    using System;
    using TemplateRecord.Block;

    public class Publipostage : FormBlock<MetierMailing>
    {
        private System.ComponentModel.IContainer components;

        public Publipostage()
        {
            this.InitializeComponent();
            BlockParametre parametre = new BlockParametre {
                TitreEnCreation = LoadPack.Translate("Création d'une campagne de publipostage/Mailing"),
                TitreEnModification = LoadPack.Translate("Visualisation d'une campagne de publipostage/Mailing"),
                TitreAction = LoadPack.Translate("Création d'une campagne de publipostage/Mailing")
            };
            BlockParametre.ParametreIBlock blockEntMailing = new BlockParametre.ParametreIBlock(new BlockEntMailing(), LoadPack.Translate("Création du publipostage/Mailing"), LoadPack.Translate("Sélectionner les clients du publipostage à l'aide des filtres analytiques"), "", 0, true, true, false, true);
            BlockParametre.ParametreIBlock blockListeClient = new BlockParametre.ParametreIBlock(new BlockListeClient(), LoadPack.Translate("Liste des clients du mailing"), LoadPack.Translate("Liste des clients actuellement sélectionnés par les filtres définis dans le publipostage"), "MetroGroupeClient", 0x20, true, true, false, false);
            // The client list is added as an option of the selection step, not as a top-level
            // entry in ListBlock.
            blockEntMailing.OptionBlock.Add(blockListeClient);
            parametre.ListBlock.Add(blockEntMailing);
            BlockParametre.ParametreIBlock blockBons = new BlockParametre.ParametreIBlock(new BlockBons(), LoadPack.Translate("Création des bons de remise liés au publipostage"), LoadPack.Translate("Les bons de remise seront liés à ce publipostage, ce qui permettra de les exporter en même temps que les clients et/ou d'analyser leurs retours"), "", 0, true, true, false, true);
            parametre.ListBlock.Add(blockBons);
            BlockParametre.ParametreIBlock blockMailing = new BlockParametre.ParametreIBlock(new BlockMailing(), LoadPack.Translate("Rédaction du ou des publipostages"), LoadPack.Translate("Saisissez le ou les corps de message à envoyer aux clients du publipostage"), "", 0, true, true, false, true)
            {
                BlockListe = null
            };
            parametre.ListBlock.Add(blockMailing);
            // Called only after every block has been added, so the form receives the complete step
            // list.
            this.SetBlockParametre(parametre);
            base.EvCreationMetierDirect += (sender, e) => {
                e.Metier = new MetierMailing();
            };
            base.EvLoadMetier += (sender, e) => {
                // The reference is converted to a long before loading, so a value that cannot be
                // converted to a long makes the conversion throw.
                e.Metier = MetierMailing.LoadMailing(e.ContexteMetier, Convert.ToInt64(e.No_Reference));
                // The handler keeps a reference to blockMailing, so opening an existing campaign
                // starts on the message-writing step, while creating one does not change the
                // default step.
                this.SetDefaultBlock(new BlockParametre.ParametreIBlock[] { blockMailing });
            };
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container only during explicit disposal and only when one exists.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes the form and the inherited split container to 1008 by 661 between the suspend and
        /// resume layout calls, so layout runs once after all sizes are set.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerInfo)).BeginInit();
            this.vSplitContainerInfo.Panel1.SuspendLayout();
            this.vSplitContainerInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // BlockSaisies
            // 
            this.BlockSaisies.Size = new System.Drawing.Size(1008, 661);
            this.vToolTip.SetToolTip(this.BlockSaisies, "");
            // 
            // vSplitContainerInfo
            // 
            this.vToolTip.SetToolTip(this.vSplitContainerInfo.Panel1, "");
            this.vToolTip.SetToolTip(this.vSplitContainerInfo.Panel2, "");
            this.vSplitContainerInfo.Size = new System.Drawing.Size(1008, 661);
            this.vToolTip.SetToolTip(this.vSplitContainerInfo, "");
            // 
            // Publipostage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 661);
            this.Name = "Publipostage";
            this.Text = "Publipostage";
            this.vToolTip.SetToolTip(this, "");
            this.vSplitContainerInfo.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerInfo)).EndInit();
            this.vSplitContainerInfo.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
