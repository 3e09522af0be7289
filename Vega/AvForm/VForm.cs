using System;
using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// Une fenêtre Vega
    /// </summary>
    public partial class VForm : Form
    {
        /// <summary>
        /// Levé quand la fenêtre, fermée, rend la main à sa fenêtre propriétaire
        /// </summary>
        public event EventHandler ApresParentReactive;

        /// <summary>
        /// Affiche la fenêtre (non modale) possédée par Owner
        /// </summary>
        public void ShowOwned(Form Owner)
        {
            FormClosed += (sender, e) => ApresParentReactive?.Invoke(this, EventArgs.Empty);
            Show(Owner);
        }
    }

    /// <summary>
    /// Les fenêtres du programme : la fenêtre principale, propriétaire des traitements de fond
    /// </summary>
    public partial class WindowsManager
    {
        public static WindowsManager Manager { get; } = new WindowsManager();

        public Form MainWindow { get; private set; }

        public void SetMainWindow(Form Main)
        {
            MainWindow = Main;
        }
    }
}
