using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvControl;
using norteRo.Metier.BaseSetup;
using System.IO;
using Listes;
using LoadResources;
using LienSGBDM;
using IOLicence;
using DesignProgress;
using System.Web;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.Interfaces;
using ExtractionWindow;
using static norteRo.Metier.BaseSetup.MetierDefinitions;
namespace MReportDesigner.Manager
{
    /// <summary>
    /// DefinitionsControl correspond à la première page du wizard de </br>
    /// chargement d'une définition.
    /// Cette classe permet :
    /// - de remplir la liste des définitions ;
    /// - d'ouvrir une définition ;
    /// - de créer une nouvelle définition.
    /// </summary>
    public class DefinitionsControl : Categoriseur
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Single click and double click both go through OnDefinitionSelected, differing only in
        /// the doubleClick flag.
        /// </summary>
        public DefinitionsControl()
        {
            InitializeComponent();

            base.ImgDefaultDossier = "EditionDossier48";

            SelectedChange += delegate(object snd, EventArgs e)
            {
                // A selected item that is not a DefinitionItem becomes null here, and
                // OnDefinitionSelected then ignores it.
                OnDefinitionSelected(base.SelectedItem as DefinitionItem, false);
            };

            DoubleClic += delegate(object snd, EventArgs e)
            {
                OnDefinitionSelected(base.SelectedItem as DefinitionItem, true);
            };
        }

        /// <summary>
        /// Classe de données de l'évènement </br>
        /// DefinitionControl.SelectedDefinitions
        /// </summary>
        public class SelectedDefinitionsEventArgs
        {
            public MetierDefinitions SelectedDefinition;
            public DefinitionItem SelectedItem;
            public bool DoubleClick;
            /// <summary>
            /// Internal, so only this assembly builds these arguments.
            /// </summary>
            internal SelectedDefinitionsEventArgs(MetierDefinitions def, DefinitionItem item, bool doubleClick)
            {
                SelectedDefinition = def;
                SelectedItem = item;
                DoubleClick = doubleClick;
            }
        }

        /// <summary>
        /// Arguments pour l'évènement LoadListDone
        /// </summary>
        public class LoadListDoneEventArgs
        {
            /// <summary>
            /// True by default: a LoadListDone handler must set it to false to skip GenListe.
            /// </summary>
            public bool RefreshList = true;
            public LoadListDoneEventArgs() { }
        }

        /// <summary>Gets or sets  a mandatory property, which are the categories handle by the control.</summary>

        public MetierDefinitions.Category CategoriesHandled
        {
            get { return _Categories; }
            set 
            { 
                _Categories = value;
                // Recounted on every set. All is never counted; each other flag present adds one.
                // Example: MReportDefinition | MReport gives 2.
                _NbCategoriesHandled = 0;
                foreach (MetierDefinitions.Category c in Enum.GetValues(typeof(MetierDefinitions.Category)))
                {
                    if (c != MetierDefinitions.Category.All && (_Categories & c) > 0) _NbCategoriesHandled++;
                }
            }
        }
        private MetierDefinitions.Category _Categories = MetierDefinitions.Category.MReportDefinition | MetierDefinitions.Category.MReport;

        /// <summary>
        /// Le nombre de catégories gérées par le contrôle.
        /// Si l'utilisateur a demandé à afficher une liste sans catégorie puisqu'une seule est gérée son affichage est différent
        /// </summary>
        public int NbCategoriesHandled { get { return _NbCategoriesHandled; } }
        /// <summary>
        /// Must match the default _Categories, because field initializers do not run the
        /// CategoriesHandled setter.
        /// </summary>
        private int _NbCategoriesHandled = 2;

        /// <summary>
        /// Spécifie si on doit afficher l'icone de création d'un nouveau managed report pour initier une analyse guidée.
        /// </summary>
        public bool CanCreateManagedReport
        {
            get { return _CanCreateManagedReport; }
            set
            {
                // The only effect is storing the value; it takes effect on the next
                // OnRefreshListe.
                if (_CanCreateManagedReport != value)
                {
                    _CanCreateManagedReport = value;
                }
            }
        }
        private bool _CanCreateManagedReport = false;

        /// <summary>
        /// Gets or sets to filter the definitions selectors.
        /// </summary>
        public string[] Selectors { get { return _PreferedSelectors; } set { _PreferedSelectors = value; } }
        string[] _PreferedSelectors;

        /// <summary>
        /// Définit les chemins de type restrictions par catégorie.
        /// Par exemple, pour ManagedReports, la catégorie pourrait être ManagedReport et le path ?Edition (toutes les définitions sauf celles dont le path est 'Edtion')
        /// On peut aussi indiquer un chemin vide pour les éléments qui n'ont pas de catégories (ici il faut indiquer '!')
        /// </summary>
        /// <param name="pour"></param>
        /// <param name="cheminRestreint"></param>
        public void AjoutRestriction(MetierDefinitions.Category pour,string cheminRestreint)
        {
            // Created on first use. A null dictionary means no restriction at all.
            if (_RestrictionsPathPourCategories == null) _RestrictionsPathPourCategories = new Dictionary<Category, HashSet<string>>();
            if (!_RestrictionsPathPourCategories.ContainsKey(pour)) _RestrictionsPathPourCategories.Add(pour, new HashSet<string>());
            // Stored trimmed and lower-cased, as OnRefreshListe compares paths, so matching
            // ignores case and padding. Duplicates collapse in the set. A null cheminRestreint
            // throws.
            _RestrictionsPathPourCategories[pour].Add(cheminRestreint.Trim().ToLower());
        }
        Dictionary<Category, HashSet<string>> _RestrictionsPathPourCategories;

        /// <summary>
        /// Raised when the user select or doubleclick a definition.
        /// <br/>In the general case, informations about the definition are accessible thru the SelectedDefinition event argument.
        /// <br/> This property SelectedDefinition is null when the users click on the icon to create a new definition.
        /// </summary>
        public event SelectedDefinitionsEventHandler SelectedDefinitions;

        /// <summary>
        /// Represents methods that will handle SelectedDefinitions and SelectedDefinitions events.
        /// </summary>
        public delegate void SelectedDefinitionsEventHandler(DefinitionsControl source, SelectedDefinitionsEventArgs args);

        /// <summary>
        /// Raised when the list of definitions has been loaded.
        /// </summary>
        public event LoadListDoneEventHandler LoadListDone;
        /// <summary>
        /// Represents methods that will handle LoadListDone events.
        /// </summary>
        public delegate void LoadListDoneEventHandler(DefinitionsControl Source, LoadListDoneEventArgs Args);


        protected override void OnRefreshListe()
        {
            // Read on the calling thread before the background work starts.
            string currentUserNoProfil = LienSGBDM.SGBDM.Replicateur.CurrentUser.No_Profil;
            List<ICategorizableItem> items = new List<ICategorizableItem>();
            Rights currentRights = SGBDM.CurrentRights();
            // The new-analysis entry is added only when Designer rights, the DesignerBI licence
            // option and CanCreateManagedReport all hold. It bypasses the restriction filter
            // below.
            if (SGBDM.CurrentRights().ContainsAll(CSTRights.Designer) && SGBDM.Replicateur.CurrentLicence.HaveOption(IOLicenceOptions.DesignerBI) && _CanCreateManagedReport)
            {
                items.Add(DefinitionItem.CreateNewWithImage("new-managedreport",LoadPack.Translate("Nouvelle analyse"),"EditionType48"));
            }
            // Files are listed inside OnDo. The shared items list is only handed to the control in
            // OnEnd.
            new Traitment().OnDo(delegate(Traitment src, ProgressStats stats)
            {
                ContexteFrontEnd ctx = new ContexteFrontEnd(src);
                // With a single category there is no grouping, so no fallback path is set.
                bool pasDeCategories = NbCategoriesHandled == 1;
                string pathInconnuPourCates = LoadPack.Translate("Rapports");
                foreach (FileDescriptor f in ListFiles(ctx, currentUserNoProfil, _Categories, false, null,_PreferedSelectors,null))
                {
                    DefinitionItem item = new DefinitionItem(f);
                    if (_RestrictionsPathPourCategories!=null && _RestrictionsPathPourCategories.ContainsKey(item.Category))
                    {
                        bool ok = true;
                        foreach (string restrictedPath in _RestrictionsPathPourCategories[item.Category])
                        {
                            // CategoryPath must not be null here.
                            string test = item.CategoryPath.ToLower().Trim();
                            // Excluded when the path equals the restriction, lies below it, or the
                            // restriction is "!" and the path is not empty. Example: "edition"
                            // excludes "Edition" and "edition|ventes" but not "editions".
                            if (test==restrictedPath || test.StartsWith(restrictedPath+'|') || (restrictedPath=="!" && test!=""))
                            {
                                ok = false;
                            }
                        }
                        if (!ok) continue;
                    }

                    if (!pasDeCategories)
                    {
                        Category c = item.Category;
                        // Managed reports without a path are grouped under the translated
                        // "Rapports". A null path does not match string.Empty.
                        if (c == MetierDefinitions.Category.ManagedReport && item.CategoryPath==string.Empty)
                        {
                            item.CategoryPath = pathInconnuPourCates;
                        }
                    }
                    items.Add(item);
                }
            }).OnEnd(delegate(Traitment src, Exception ex, ref bool errorHandled)
            {
                // ex is not checked: after a failure the list is rebuilt from whatever items were
                // gathered before the error.
                ClearItems();
                AddItems(currentRights, items);
                OnLoadDone();
            }).BeginExecute(this.FindForm());
        }

        private void OnDefinitionSelected(DefinitionItem selectedItem, bool doubleClick)
        {
            // With no subscriber, or nothing selected, no definition is loaded.
            if (SelectedDefinitions == null || selectedItem == null) return;
            
            // This entry has no stored definition, so the event fires at once with a null
            // SelectedDefinition.
            if (selectedItem.Id=="new-managedreport")
            {
                SelectedDefinitions(this, new SelectedDefinitionsEventArgs(null, selectedItem, doubleClick));
                return;
            }

            // Assigned in OnDo and read in OnEnd. If loading throws, ex is set and the event is
            // not raised.
            DefinitionsControl.SelectedDefinitionsEventArgs args=null;
            new Traitment(LoadResources.LoadPack.Translate("Chargement des définitions")).OnDo(delegate(Traitment src, ProgressStats stats)
            {
                args = new SelectedDefinitionsEventArgs(MetierDefinitions.LoadFromDefinitions(new ContexteFrontEnd(src), selectedItem.Id), selectedItem, doubleClick);
            }).OnEnd(delegate(Traitment traitment, Exception ex, ref bool handleException) 
            {
                if (ex == null)
                    SelectedDefinitions(this, args);
            }).BeginExecute(this.FindForm());
        }

        /// <summary>
        /// Méthode déclenchée suite à un renommage ou une duplication dans le menu contextuel
        /// </summary>
        /// <param name="ModifiedItems"></param>
        protected override void OnModify(ICategorizableItem[] ModifiedItems)
        {
            
        }

        private void OnLoadDone()
        {
            LoadListDoneEventArgs args = new LoadListDoneEventArgs();
            // Without subscribers, RefreshList stays true and GenListe always runs.
            if (LoadListDone != null)
            {
                LoadListDone(this, args);
            }
            // Le controleur peut demander de relister
            if (args.RefreshList)
            {
                GenListe();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }

    /// <summary>
    /// List entry built either from a FileDescriptor or, through CreateNewWithImage, as a "new-"
    /// command.
    /// </summary>
    public class DefinitionItem : ICategorizableItem
    {
        /// <summary>
        /// True for ids such as "new-managedreport".
        /// </summary>
        public bool NewCommand { get { return _NoInterne.StartsWith("new-"); } }

        public MetierDefinitions.Category Category { get { return _Category; }  }
        /// <summary>
        /// This default survives only for CreateNewWithImage items; the descriptor constructor
        /// overwrites it.
        /// </summary>
        MetierDefinitions.Category _Category = MetierDefinitions.Category.MReport;
        public string CategoryPath { get { return _Path; } set { _Path = value; } }
        public string Id { get { return _NoInterne; } }
        /// <summary>
        /// A null or empty profile counts as public.
        /// </summary>
        public bool IsPublic { get { return _Profil == "" || _Profil == null; } }

        public string Image
        {
            get
            {
                // An explicit image wins. Otherwise only the profile picks the icon, since the
                // switch has nothing but a default case.
                if (_Image != "" && _Image != null) return _Image;
                switch (_Category)
                {
                    default:
                        {
                            if (_Profil == null || _Profil == "") return "EditionPublique48";
                            else return "EditionPrivee48";

                        }
                }
            }
        }
        private string _Image;
        public bool IsEditable { get { return false; } }
        public bool IsEnabled(Rights Rights) { return true; }

        /// <summary>
        /// Assignments are discarded; the title always comes from the descriptor or
        /// CreateNewWithImage.
        /// </summary>
        public string Titre { get { return _Libelle; } set { } }
        public string UID { get { return _UID; } }

        string _NoInterne = "";
        string _Libelle = "";
        string _Profil = "";
        string _Path = "";
        string _UID = "";
        private DefinitionItem() { }
        public DefinitionItem(FileDescriptor descriptor)
        {
            _Category = descriptor.Category;
            _Libelle = descriptor.Libelle;
            _NoInterne = descriptor.NoInterne;
            _Path = descriptor.Path;
            _Profil = descriptor.Profil;
            _UID = descriptor.UID;
        }
        /// <summary>
        /// Retourne un item que l'on affiche en général '(+) Nouvelle analyse', '(+) Nouveau rapport' ou '(+) nouveau tableau croisé dynamique'
        /// </summary>
        public static DefinitionItem CreateNewWithImage(string id, string txt,string image)
        {
            // Profil, Path and UID stay empty, so the entry is public and uncategorised.
            return new DefinitionItem() { _Libelle = txt, _NoInterne = id, _Image=image };
        }
    }
}
