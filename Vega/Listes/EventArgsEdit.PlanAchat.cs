using System;

namespace Listes
{
    /// <summary>
    /// La cellule saisie ; Valide répond à CanEditLine
    /// </summary>
    public partial class EventArgsEdit : EventArgs
    {
        public int Ligne { get; }
        public int Colonne { get; }
        public bool Valide { get; set; }

        public EventArgsEdit(int Ligne, int Colonne)
        {
            this.Ligne = Ligne;
            this.Colonne = Colonne;
        }
    }
}
