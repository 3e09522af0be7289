/*
 * Hosts a BrowseRecordFormTemplate that fills the window, above a bottom row with the Valider and
 * Annuler buttons. Valider runs the record's own Valider, Annuler just closes the window, and
 * GetContain returns the hosted record.
 */
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LoadResources;

namespace TemplateRecord
{
    /// <summary>
    /// La fenêtre d'une fiche : la fiche et les boutons Valider et Annuler
    /// </summary>
    public partial class BrowseRecordFormTemplateContainer : VForm, IBrowseRecordFormTemplateContainer
    {
        private readonly BrowseRecordFormTemplate _Contain;
        /// <summary>
        /// Internal so the hosted record can enable or disable it, as it does for read-only
        /// display.
        /// </summary>
        internal readonly Button Valider = new Button { Name = "Valider", Text = LoadPack.Translate("&Valider"), AutoSize = true };

        public BrowseRecordFormTemplateContainer(BrowseRecordFormTemplate Contain)
        {
            _Contain = Contain;
            ClientSize = new Size(640, 480);
            Contain.Dock = DockStyle.Fill;
            Button annuler = new Button { Name = "Annuler", Text = LoadPack.Translate("&Annuler"), AutoSize = true };
            FlowLayoutPanel boutons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow, Annuler, added first, sits at the right edge and Valider
            // sits to its left.
            boutons.Controls.Add(annuler);
            boutons.Controls.Add(Valider);
            Valider.Click += (sender, e) => _Contain.Valider();
            annuler.Click += (sender, e) => Close();
            Controls.Add(Contain);
            Controls.Add(boutons);
        }

        public IBrowseRecordFormTemplate GetContain()
        {
            return _Contain;
        }
    }
}
