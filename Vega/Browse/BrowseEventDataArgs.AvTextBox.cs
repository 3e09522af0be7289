using System;

namespace Browse
{
    /// <summary>
    /// Une sélection dans une grille : la référence choisie, ou l'annulation
    /// </summary>
    public partial class BrowseEventDataArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public object ChampDeSelection { get; }

        public BrowseEventDataArgs(bool Cancel, object ChampDeSelection)
        {
            this.Cancel = Cancel;
            this.ChampDeSelection = ChampDeSelection;
        }
    }
}
