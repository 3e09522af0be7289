using System.ComponentModel;

namespace AvSaisie
{
    /// <summary>
    /// Lie une liste à la colonne d'état (Champ) de sa table
    /// </summary>
    public partial class ReActivation : Component
    {
        public string Champ { get; set; } = "";
        public string Table { get; set; } = "";
        public Browse.Browse Liste { get; set; }
    }
}
