using System.Drawing;
using System.Windows.Forms;
using AvForm;
using AvTextBox;
using Filters;
using LoadResources;

namespace LienSGBDM.UIs
{
    /// <summary>
    /// La fenêtre de sélection d'un contrôle de recherche : une grille ; ret reçoit la référence choisie ("" : annulé)
    /// </summary>
    public partial class SelectForm : VForm
    {
        public string ret = "";

        public Browse.Browse BSelect { get; } = new Browse.Browse { Dock = DockStyle.Fill };

        public SelectForm(string Titre, AvAbstractRecherche Appelant, FilterComponent Filtre)
        {
            Text = Titre == "" ? LoadPack.Translate("Sélection") : Titre;
            Button choisir = new Button { Text = LoadPack.Translate("Choisir"), Dock = DockStyle.Bottom };
            choisir.Click += (sender, e) => Choisit();
            BSelect.DoubleClick += (sender, e) => Choisit();
            Controls.Add(BSelect);
            Controls.Add(choisir);
        }

        private void Choisit()
        {
            ret = BSelect.SelectReference;
            if (ret != "")
                Close();
        }

        /// <summary>
        /// Met la fenêtre en forme avant son affichage : une taille par défaut, centrée sur sa propriétaire
        /// </summary>
        public void MiseEnForme()
        {
            if (Size.Width < 200 || Size.Height < 150)
                Size = new Size(500, 400);
            StartPosition = Owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
        }
    }
}
