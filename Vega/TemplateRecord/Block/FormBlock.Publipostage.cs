/*
 * Runs a step-by-step wizard over a TMetier business object, as described by a BlockParametre,
 * which SetBlockParametre must supply before the form loads. On load it gets the object through
 * EvCreationMetierDirect when No_Reference is null, and through EvLoadMetier otherwise. Each move
 * through Affiche first stores the current block's input into the object, then shows the new
 * block. Enregistre saves the object through SGBDM.Action and closes the form on success.
 */
using System;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using RepGestionBase;
using TemplateObjet;

namespace TemplateRecord.Block
{
    /// <summary>
    /// Un assistant de saisie d'un objet métier, étape par étape ; No_Reference null : création, sinon l'objet est chargé
    /// </summary>
    public partial class FormBlock<TMetier> : VForm
    {
        public class CreationMetierEventArgs : EventArgs
        {
            /// <summary>
            /// The event handler is expected to fill this; if no handler sets it, Metier stays at
            /// its default value.
            /// </summary>
            public TMetier Metier;
        }

        public class LoadMetierEventArgs : EventArgs
        {
            public TMetier Metier;
            public ContexteMetier ContexteMetier;
            public object No_Reference;
        }

        public event EventHandler<CreationMetierEventArgs> EvCreationMetierDirect;
        public event EventHandler<LoadMetierEventArgs> EvLoadMetier;

        protected SplitContainer vSplitContainerInfo = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
        protected Panel BlockSaisies = new Panel { Dock = DockStyle.Fill };
        protected ToolTip vToolTip = new ToolTip();

        private readonly Label _Titre = new Label { Dock = DockStyle.Top, Height = 40, Font = new System.Drawing.Font(Control.DefaultFont, System.Drawing.FontStyle.Bold) };
        private readonly Label _Description = new Label { Dock = DockStyle.Top, Height = 80 };
        private readonly FlowLayoutPanel _Options = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
        private readonly Button _Precedent = new Button { Name = "vBPrecedent", Text = LoadPack.Translate("< Précédent"), AutoSize = true };
        private readonly Button _Suivant = new Button { Name = "vBSuivant", Text = LoadPack.Translate("Suivant >"), AutoSize = true };
        private readonly Button _Enregistrer = new Button { Name = "vBEnregistrer", Text = LoadPack.Translate("Enregistrer"), AutoSize = true };
        private BlockParametre _Parametre;
        private BlockParametre.ParametreIBlock[] _DefaultBlock;
        private BlockParametre.ParametreIBlock _Courant;
        private int _Etape;

        /// <summary>
        /// Le numéro de l'objet à charger ; null : création
        /// </summary>
        public object No_Reference { get; set; }

        public TMetier Metier { get; private set; }

        public FormBlock()
        {
            FlowLayoutPanel boutons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            boutons.Controls.AddRange(new Control[] { _Enregistrer, _Suivant, _Precedent });
            vSplitContainerInfo.Panel1.Controls.AddRange(new Control[] { _Options, _Description, _Titre });
            vSplitContainerInfo.Panel2.Controls.AddRange(new Control[] { BlockSaisies, boutons });
            Controls.Add(vSplitContainerInfo);
            vSplitContainerInfo.SplitterDistance = 250;
            // Both buttons index from _Etape, the last main step shown. Showing an option block
            // does not change _Etape, so Previous and Next move relative to that block's step.
            _Precedent.Click += (sender, e) => Affiche(_Parametre.ListBlock[_Etape - 1]);
            _Suivant.Click += (sender, e) => Affiche(_Parametre.ListBlock[_Etape + 1]);
            _Enregistrer.Click += (sender, e) => Enregistre();
        }

        public void SetBlockParametre(BlockParametre Parametre)
        {
            _Parametre = Parametre;
        }

        /// <summary>
        /// Les blocs montrés à l'ouverture d'un objet chargé
        /// </summary>
        public void SetDefaultBlock(BlockParametre.ParametreIBlock[] Blocks)
        {
            _DefaultBlock = Blocks;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (No_Reference == null)
            {
                CreationMetierEventArgs creation = new CreationMetierEventArgs();
                EvCreationMetierDirect?.Invoke(this, creation);
                Metier = creation.Metier;
                Text = _Parametre.TitreEnCreation;
            }
            else
            {
                // The loading handler receives the reference to load and a front-end business
                // context built on a new ProgressTraitment.
                LoadMetierEventArgs chargement = new LoadMetierEventArgs { ContexteMetier = new ContexteFrontEnd(new ProgressTraitment()), No_Reference = No_Reference };
                EvLoadMetier?.Invoke(this, chargement);
                Metier = chargement.Metier;
                Text = _Parametre.TitreEnModification;
            }
            // A loaded object opens on the first default block if any were given. A new object, or
            // a loaded one with no defaults, opens on the first step.
            Affiche(No_Reference != null && _DefaultBlock != null && _DefaultBlock.Length > 0 ? _DefaultBlock[0] : _Parametre.ListBlock[0]);
        }

        /// <summary>
        /// Range la saisie du bloc courant puis montre le bloc : une étape, ou un bloc offert en option par l'étape
        /// </summary>
        private void Affiche(BlockParametre.ParametreIBlock Bloc)
        {
            // _Courant is null on the first display, so no input is stored before the first block
            // is shown.
            _Courant?.Block.ValideMetier();
            _Courant = Bloc;
            // Only a main step updates _Etape. For an option block, or a default block not in
            // ListBlock, the previous index is kept, which is 0 on the first display.
            if (_Parametre.ListBlock.Contains(Bloc))
                _Etape = _Parametre.ListBlock.IndexOf(Bloc);
            Control saisie = (Control)Bloc.Block;
            saisie.Dock = DockStyle.Fill;
            // The block's control is used as given, so showing the same block again re-adds the
            // same instance, and ChargeMetier reloads it from the object.
            BlockSaisies.Controls.Clear();
            BlockSaisies.Controls.Add(saisie);
            Bloc.Block.ChargeMetier(Metier);
            _Titre.Text = Bloc.Titre;
            _Description.Text = Bloc.Description;
            _Options.Controls.Clear();
            // The options come from the current main step, so they stay listed while one of that
            // step's option blocks is shown.
            foreach (BlockParametre.ParametreIBlock option in _Parametre.ListBlock[_Etape].OptionBlock)
            {
                Button bouton = new Button { Text = option.Titre, AutoSize = true };
                bouton.Click += (sender, e) => Affiche(option);
                _Options.Controls.Add(bouton);
            }
            _Precedent.Enabled = _Etape > 0;
            // With three steps and index 2 shown, Next is disabled and Previous is enabled.
            _Suivant.Enabled = _Etape < _Parametre.ListBlock.Count - 1;
        }

        /// <summary>
        /// Enregistre l'objet par le réplicateur, puis ferme l'assistant
        /// </summary>
        private void Enregistre()
        {
            // The shown block's input is stored before saving so that the last edits are included.
            _Courant.Block.ValideMetier();
            // Metier must implement IMetierBlock or the cast throws. The success callback sets
            // DialogResult to OK before closing.
            SGBDM.Action(this, ctx => ((IMetierBlock)Metier).Enregistre(ctx), traitment =>
            {
                DialogResult = DialogResult.OK;
                Close();
            }, null, _Parametre.TitreAction);
        }
    }
}
