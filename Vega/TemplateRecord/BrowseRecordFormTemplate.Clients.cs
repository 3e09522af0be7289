using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using PlugIns;
using RepGestionBase.Replication;

namespace TemplateRecord
{
    /// <summary>
    /// Une fiche : elle charge sa ligne (Charger), l'enregistre par les instructions qu'elle donne (Enregistrer)
    /// au réplicateur, puis lit les clés créées (Enregistre) ; sa fenêtre se ferme alors
    /// </summary>
    public partial class BrowseRecordFormTemplate : UserControl, IBrowseRecordFormTemplate
    {
        protected object[] BrowseContext = new object[0];

        /// <summary>
        /// La référence de la ligne, "" tant qu'elle n'est pas créée
        /// </summary>
        protected string Reference = "";

        private bool _Validated;
        private BrowseRecordFormTemplateContainer _Window;
        private Form _Owner;

        public VForm CreateRecordWindow(Form Owner)
        {
            _Owner = Owner;
            PluginWindowsAddonTab.PlaceTabs(this);
            return _Window = new BrowseRecordFormTemplateContainer(this);
        }

        public void SetBrowseContext(object[] Context)
        {
            BrowseContext = Context ?? new object[0];
        }

        public void LoadData(string Reference, bool LectureSeule, string Titre)
        {
            this.Reference = Reference ?? "";
            Charger();
            _Window.Text = string.IsNullOrEmpty(Titre) ? Text : Titre;
            _Window.Valider.Enabled = !LectureSeule;
            if (!_Window.Visible)
                _Window.ShowOwned(_Window.Owner ?? _Owner);
        }

        public bool GetIfRecordValidated()
        {
            return _Validated;
        }

        public virtual object GetActiveReference()
        {
            return Reference;
        }

        protected virtual void Charger()
        {
        }

        protected virtual Instructions Enregistrer()
        {
            return new Instructions();
        }

        protected virtual void Enregistre(NoReturns Retour)
        {
        }

        /// <summary>
        /// Envoie les instructions de la fiche au réplicateur, en tâche de fond ; réussi, ferme la fenêtre
        /// </summary>
        public void Valider()
        {
            Instructions instructions = Enregistrer();
            NoReturns retour = null;
            SGBDM.Action(_Window, ctx => retour = ctx.SendToReplicateur(instructions), traitment =>
            {
                Enregistre(retour);
                _Validated = true;
                _Window.Close();
            }, null, LoadPack.Translate("Enregistrement"));
        }
    }
}
