using System;
using System.Linq;
using System.Windows.Forms;
using IOLicence;
using LienSGBDM;

namespace PlugIns
{
    public class MsgActionEndCallbackArgs : EventArgs
    {
        public bool Cancel { get; }

        public MsgActionEndCallbackArgs(bool Cancel)
        {
            this.Cancel = Cancel;
        }
    }

    /// <summary>
    /// Appelé quand l'action demandée par un message entre fenêtres est finie
    /// </summary>
    public delegate void MsgActionEndCallback(MsgActionEndCallbackArgs Args);

    /// <summary>
    /// Une entrée de menu qui ouvre une fenêtre : son chemin dans les menus (niveaux séparés par '|') et le type de la fenêtre
    /// </summary>
    public class VFormPluginEntry : PluginEntry
    {
        public string Icon { get; }
        public string Path { get; }
        public string Key { get; }
        public Type FormType { get; }

        public VFormPluginEntry(string Icon, string Path, string Key, Type FormType, CSTRights[] Rights)
        {
            this.Icon = Icon;
            this.Path = Path;
            this.Key = Key;
            this.FormType = FormType;
            Title = Path;
            this.Rights = Rights ?? new CSTRights[0];
        }
    }

    /// <summary>
    /// Un onglet qu'un module ajoute au conteneur d'une fenêtre (ou d'une sous-fenêtre) d'un autre module
    /// </summary>
    public class PluginWindowsAddonTab : PluginEntry
    {
        public string ParentForm { get; }
        public string SubForm { get; }
        public string Container { get; }
        public Type TabType { get; }

        public PluginWindowsAddonTab(string ParentForm, string Container, string Title, Type TabType, CSTRights[] Rights)
            : this(ParentForm, "", Container, Title, TabType, Rights)
        {
        }

        public PluginWindowsAddonTab(string ParentForm, string SubForm, string Container, string Title, Type TabType, CSTRights[] Rights)
        {
            this.ParentForm = ParentForm;
            this.SubForm = SubForm;
            this.Container = Container;
            this.TabType = TabType;
            this.Title = Title;
            this.Rights = Rights ?? new CSTRights[0];
        }

        /// <summary>
        /// Ajoute à son conteneur (un TabControl) les onglets que les modules accordés par la licence et les droits
        /// de l'utilisateur donnent à Target ; le titre "-" est le texte du contrôle de l'onglet
        /// </summary>
        public static void PlaceTabs(Control Target)
        {
            string type = Target.GetType().ToString();
            foreach (PluginWindowsAddonTab entry in PluginManager.DefaultManager.Entries<PluginWindowsAddonTab>(SGBDM.Replicateur.CurrentLicence)
                .Where(e => e.ParentForm == type && e.IsAllowed(SGBDM.Replicateur.CurrentRights)))
            {
                if (!(Target.Controls.Find(entry.Container, true).FirstOrDefault() is TabControl conteneur))
                    continue;
                Control onglet = (Control)Activator.CreateInstance(entry.TabType);
                onglet.Dock = DockStyle.Fill;
                TabPage page = new TabPage(entry.Title == "-" ? onglet.Text : entry.Title);
                page.Controls.Add(onglet);
                conteneur.TabPages.Add(page);
            }
        }
    }

    /// <summary>
    /// Une fenêtre qui s'ouvre sur un client choisi
    /// </summary>
    public class PluginSelectClient : PluginEntry
    {
        public Type FormType { get; }

        public PluginSelectClient(string Title, Type FormType, CSTRights[] Rights)
        {
            this.Title = Title;
            this.FormType = FormType;
            this.Rights = Rights ?? new CSTRights[0];
        }

        /// <summary>
        /// Les actions sur les clients choisis (Selection) qu'accordent la licence et les droits de l'utilisateur ;
        /// chacune ouvre sa fenêtre, créée avec les références des clients ; Apres est appelé quand elle se ferme
        /// </summary>
        public static ToolStripItem[] Actions(IWin32Window Owner, Func<string[]> Selection, Action Apres)
        {
            return PluginManager.DefaultManager.Entries<PluginSelectClient>(SGBDM.Replicateur.CurrentLicence).Where(e => e.IsAllowed(SGBDM.Replicateur.CurrentRights))
                .Select(e => (ToolStripItem)new ToolStripMenuItem(e.Title, null, (sender, a) =>
                {
                    string[] clients = Selection();
                    if (clients.Length == 0)
                        return;
                    Form fenetre = (Form)Activator.CreateInstance(e.FormType, new object[] { clients });
                    fenetre.FormClosed += (s, f) => Apres();
                    fenetre.Show(Owner);
                })).ToArray();
        }
    }

    /// <summary>
    /// Le traitement d'un code lu (code barres, carte…) qu'offre un module
    /// </summary>
    public class PluginLectureCode : PluginEntry
    {
        public Type HandlerType { get; }

        public PluginLectureCode(Type HandlerType)
        {
            this.HandlerType = HandlerType;
            Title = HandlerType.Name;
        }
    }
}
