using System;
using IOLicence;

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
