using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IOLicence;
using TemplateObjet.Interfaces;

namespace AvControl
{
    /// <summary>
    /// Une liste d'éléments rangés par le chemin de leur catégorie : un groupe par chemin
    /// </summary>
    public partial class Categoriseur : UserControl
    {
        private readonly ListView _Liste = new ListView { Dock = DockStyle.Fill, View = View.LargeIcon, MultiSelect = false, HideSelection = false };
        private readonly List<ICategorizableItem> _Items = new List<ICategorizableItem>();

        public Categoriseur()
        {
            Controls.Add(_Liste);
            _Liste.SelectedIndexChanged += (sender, e) =>
            {
                if (_Liste.SelectedItems.Count > 0)
                    SelectedChange?.Invoke(this, EventArgs.Empty);
            };
            _Liste.DoubleClick += (sender, e) => DoubleClic?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// L'icône des dossiers (chemins)
        /// </summary>
        public string ImgDefaultDossier { get; set; } = "";

        public event EventHandler SelectedChange;

        public event EventHandler DoubleClic;

        public ICategorizableItem SelectedItem => _Liste.SelectedItems.Count > 0 ? (ICategorizableItem)_Liste.SelectedItems[0].Tag : null;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            OnRefreshListe();
        }

        /// <summary>
        /// (Re)charge les éléments : ClearItems, AddItems puis GenListe
        /// </summary>
        protected virtual void OnRefreshListe()
        {
        }

        /// <summary>
        /// Après un renommage ou une duplication
        /// </summary>
        protected virtual void OnModify(ICategorizableItem[] ModifiedItems)
        {
        }

        public void ClearItems()
        {
            _Items.Clear();
        }

        /// <summary>
        /// Ajoute les éléments que les droits permettent
        /// </summary>
        public void AddItems(Rights Rights, List<ICategorizableItem> Items)
        {
            _Items.AddRange(Items.FindAll(i => i.IsEnabled(Rights)));
        }

        /// <summary>
        /// Refait l'affichage : un groupe par chemin de catégorie
        /// </summary>
        public void GenListe()
        {
            _Liste.BeginUpdate();
            _Liste.Items.Clear();
            _Liste.Groups.Clear();
            foreach (ICategorizableItem item in _Items)
            {
                string chemin = item.CategoryPath ?? "";
                ListViewGroup groupe = _Liste.Groups[chemin] ?? _Liste.Groups.Add(chemin, chemin.Replace("|", " / "));
                _Liste.Items.Add(new ListViewItem(item.Titre, item.Image, groupe) { Tag = item });
            }
            _Liste.EndUpdate();
        }
    }
}
