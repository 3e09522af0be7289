/*
 * Shows a borderless tooltip form, kept out of the taskbar, just under a target control. It
 * displays the translated message for an error number and is owned by the target's form.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;

namespace AvForm
{
    /// <summary>
    /// Une bulle d'erreur sous un contrôle : le message de son numéro
    /// </summary>
    public partial class VCtrlHotSpot : Form
    {
        private static readonly Dictionary<int, string> _Messages = new Dictionary<int, string>
        {
            { 150994945, "Ce champ doit être renseigné" },
            { 150994948, "La valeur saisie n'existe pas" }
        };

        public VCtrlHotSpot(Control Cible, int IdMessage)
        {
            // Unknown numbers fall back to "Erreur " followed by the number, and that text is
            // translated too.
            Text = LoadPack.Translate(_Messages.TryGetValue(IdMessage, out string message) ? message : "Erreur " + IdMessage);
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = SystemColors.Info;
            Controls.Add(new Label { Text = Text, AutoSize = true, ForeColor = Color.DarkRed, Padding = new Padding(4) });
            // The bubble is 60 pixels wider than the target and one line high; its corner sits at
            // the target's bottom-left corner in screen coordinates.
            Size = new Size(Cible.Width + 60, 24);
            Location = Cible.PointToScreen(new Point(0, Cible.Height));
            // The constructor shows the form itself, so creating the object is enough to display
            // the bubble.
            Show(Cible.FindForm());
        }
    }
}
