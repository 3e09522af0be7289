using System;
using System.Windows.Forms;
using TemplateObjet;

namespace AvForm
{
    public partial class VForm
    {
        protected ToolTip vToolTip = new ToolTip();

        /// <summary>
        /// false : la fenêtre reste transparente jusqu'à ForceVisible (fin de son chargement)
        /// </summary>
        public bool AutoVisible { get; set; } = true;

        /// <summary>
        /// Levés au chargement, après la lecture de la disposition sauvée, et à la fermeture, avant sa sauvegarde
        /// </summary>
        public event EventHandler ApresLectureXml;
        public event EventHandler AvantSauvegardXml;

        /// <summary>
        /// Le nom sous lequel la disposition de la fenêtre est sauvée
        /// </summary>
        public string NomDeSauveGarde => GetType().FullName;

        public void ForceVisible()
        {
            if (!IsDisposed)
                Opacity = 1;
        }

        /// <summary>
        /// Des données saisies ne sont pas encore enregistrées
        /// </summary>
        protected virtual bool ContainHasBeenModified()
        {
            return false;
        }

        /// <summary>
        /// Applique les réglages d'affichage, au chargement
        /// </summary>
        public virtual void UpdateIU(UserConfort UserConfort)
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!AutoVisible)
                Opacity = 0;
            base.OnLoad(e);
            ApresLectureXml?.Invoke(this, EventArgs.Empty);
            if (!Parametre.Params.DesignMode)
                UpdateIU(new UserConfort());
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            AvantSauvegardXml?.Invoke(this, EventArgs.Empty);
            base.OnFormClosing(e);
        }
    }
}
