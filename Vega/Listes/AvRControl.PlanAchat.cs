using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// L'éditeur de texte d'une cellule : Entrée ou Tab valide, Échap abandonne
    /// </summary>
    public partial class AvRControl : TextBox
    {
        public AvRControl()
        {
            Visible = false;
            BorderStyle = BorderStyle.FixedSingle;
        }

        public virtual object Donnee => Text;

        public virtual bool OnValidating()
        {
            return true;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Enter || keyData == Keys.Tab || base.IsInputKey(keyData);
        }
    }
}
