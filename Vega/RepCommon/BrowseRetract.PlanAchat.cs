using System;
using System.Collections.Generic;
using System.Linq;

namespace RepCommon
{
    /// <summary>
    /// La liste SQL d'un axe de plan d'achats ; un clic sur son en-tête la met au total (TotalList : tout l'axe)
    /// </summary>
    public partial class BrowseRetract : Browse.Browse
    {
        private bool _TotalList;

        public ElementDeSaisie ElementDeSaisie { get; set; }
        public utilitaires.ThemeRoutines.SPNP ModeOuverture { get; set; }
        public int SelectNiveauTree { get; set; }

        /// <summary>
        /// Levés avant et après un changement du choix
        /// </summary>
        public event EventHandler EvAvantChangeSelection;
        public event EventHandler EvChangeSelection;

        public bool TotalList
        {
            get { return _TotalList; }
            set
            {
                if (value == _TotalList)
                    return;
                OnAvantChangeSelection();
                _TotalList = value;
                Invalidate();
                OnChangeSelection();
            }
        }

        protected override bool Grise => _TotalList;

        protected override void OnClicEntete()
        {
            TotalList = !TotalList;
        }

        protected override void OnAvantChangeSelection()
        {
            EvAvantChangeSelection?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnChangeSelection()
        {
            EvChangeSelection?.Invoke(this, EventArgs.Empty);
        }

        public void ClearList()
        {
            Items = new Listes.BListViewItemCollection();
            ForceSelection(-1);
        }

        /// <summary>
        /// Les clés des lignes choisies
        /// </summary>
        public List<string> GetSelectedNoInterne()
        {
            return GetMultiSelect().Select(l => Convert.ToString(Items[l].data[Columns.Count].donnee)).ToList();
        }
    }
}
