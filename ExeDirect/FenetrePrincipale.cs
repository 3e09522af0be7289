using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using PlugIns;

namespace ExeDirect
{
    /// <summary>
    /// La fenêtre principale : ses menus ouvrent les fenêtres des plug-ins que la licence et les droits de l'utilisateur accordent
    /// </summary>
    public class FenetrePrincipale : Form
    {
        private Connexion _Connexion;

        public FenetrePrincipale()
        {
            Text = "Vega";
            ClientSize = new Size(800, 600);
            MainMenuStrip = new MenuStrip();
            Controls.Add(MainMenuStrip);
            AvForm.WindowsManager.Manager.SetMainWindow(this);
        }

        /// <summary>
        /// L'action de message donnée en ligne de commande (par exemple « journal » et son ULogInfo), faite une fois connecté
        /// </summary>
        public string[] MsgAction { get; set; } = new string[0];

        public Connexion Connexion
        {
            get { return _Connexion; }
            set
            {
                _Connexion = value;
                value.EvConnection += (sender, e) => ConstruitMenus();
                value.EvConnection += (sender, e) => FaitMsgAction();
                value.EvEchecConnection += (sender, e) => ProposeConnexion();
            }
        }

        /// <summary>
        /// Un menu par niveau du chemin de chaque entrée (séparés par '|', accélérateurs '&' gardés)
        /// </summary>
        private void ConstruitMenus()
        {
            MainMenuStrip.Items.Clear();
            foreach (VFormPluginEntry entry in PluginManager.DefaultManager.Entries<VFormPluginEntry>(SGBDM.Replicateur.CurrentLicence).Where(e => e.IsAllowed(SGBDM.Replicateur.CurrentRights)))
            {
                ToolStripItemCollection items = MainMenuStrip.Items;
                ToolStripMenuItem item = null;
                foreach (string niveau in entry.Path.Split('|'))
                {
                    item = items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == niveau);
                    if (item == null)
                        items.Add(item = new ToolStripMenuItem(niveau));
                    items = item.DropDownItems;
                }
                item.Click += (sender, e) => ((Form)Activator.CreateInstance(entry.FormType)).Show(this);
            }
        }

        private void FaitMsgAction()
        {
            string[] action = MsgAction;
            MsgAction = new string[0];
            if (action.Length > 0)
                PluginManager.DefaultManager.MsgActionProcess(this, action, null);
        }

        /// <summary>
        /// Connexion annulée ou refusée : se connecter de nouveau, ou quitter
        /// </summary>
        private void ProposeConnexion()
        {
            if (MessageBox.Show(this, LoadPack.Translate("Vous n'êtes pas connecté. Voulez-vous vous connecter ?"), Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
                _Connexion.Connect();
            else
                Close();
        }
    }
}
