using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using Listes;
using RepGestionSQL;
using TemplateObjet;
using TemplateRecord;

namespace Browse
{
    /// <summary>
    /// Une grille qui montre les lignes d'une requête : SELECT SqlChampDeReference, les ChampSQL des colonnes
    /// FROM SqlAddTable WHERE SqlAddWhere, lue directement dans la base ; BCreer et BModifier ouvrent la fiche TypeFormSaisie
    /// </summary>
    public partial class Browse : BListView
    {
        private Button _BCreer;
        private Button _BModifier;

        public string SqlAddTable { get; set; } = "";
        public string SqlAddWhere { get; set; } = "";
        public string SqlChampDeReference { get; set; } = "";
        public string GuidBrowse { get; set; }
        public string SQLLien { get; set; }
        public bool SupportLocalization { get; set; }
        public object LinkedTabForms { get; set; }
        public Button BSelect { get; set; }
        public Button BLien { get; set; }
        public Button BSupprimer { get; set; }

        /// <summary>
        /// Le type (nom complet) de la fiche (IBrowseRecordFormTemplate) qui crée et modifie les lignes
        /// </summary>
        public string TypeFormSaisie { get; set; } = "";

        /// <summary>
        /// Le contexte donné aux fiches ouvertes par la liste
        /// </summary>
        public object[] BrowseContext { get; set; } = new object[0];

        public Button BCreer
        {
            get { return _BCreer; }
            set
            {
                _BCreer = value;
                if (value != null)
                    value.Click += (sender, e) => Saisie("");
            }
        }

        public Button BModifier
        {
            get { return _BModifier; }
            set
            {
                _BModifier = value;
                if (value != null)
                    value.Click += (sender, e) => Saisie((string)ChampDeReference);
            }
        }

        public Browse()
        {
            Grille.ItemActivate += (sender, e) => (BSelect ?? BModifier)?.PerformClick();
            Grille.DoubleClick += (sender, e) => OnDoubleClick(e);
        }

        /// <summary>
        /// Les références des lignes sélectionnées
        /// </summary>
        public string[] SelectedReferences => Grille.SelectedIndices.Cast<int>().Select(i => (string)Items[i].Reference).ToArray();

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Columns.OfType<BrowseColumnHeader>().Any())
                Actualiser();
        }

        /// <summary>
        /// Relit les lignes ; la ligne sélectionnée le reste
        /// </summary>
        public void Actualiser()
        {
            object selection = ChampDeReference;
            List<BrowseColumnHeader> colonnes = Columns.OfType<BrowseColumnHeader>().ToList();
            string sql = "SELECT " + SqlChampDeReference + ", " + string.Join(", ", colonnes.Select(c => c.ChampSQL)) + " FROM " + SqlAddTable
                + (string.IsNullOrEmpty(SqlAddWhere) ? "" : " WHERE " + SqlAddWhere) + " ORDER BY 2";
            Items.Clear();
            new SQLDirectReader(SGBDM.ListeConnexions, sql).OnData((reader, result) =>
            {
                while (result.DataReader.Read())
                {
                    BListViewItem item = new BListViewItem(colonnes.Count) { Reference = Texte(result.DataReader.GetValue(0)) };
                    for (int i = 0; i < colonnes.Count; i++)
                        item.data[i].Text = Texte(result.DataReader.GetValue(i + 1));
                    Items.Add(item);
                }
            }).Execute(new ProgressTraitment());
            Affiche();
            Selected = Items.FindIndex(i => Equals(i.Reference, selection));
        }

        private static string Texte(object Valeur)
        {
            return Valeur is DBNull ? "" : Convert.ToString(Valeur, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Ouvre la fiche de la ligne (référence "" : création) ; la liste est relue quand elle se ferme
        /// </summary>
        private void Saisie(string Reference)
        {
            if (TypeFormSaisie == "" || Reference == null)
                return;
            IBrowseRecordFormTemplate fiche = (IBrowseRecordFormTemplate)Activator.CreateInstance(Type.GetType(TypeFormSaisie, true));
            VForm fenetre = fiche.CreateRecordWindow(FindForm());
            fenetre.ApresParentReactive += (sender, e) => Actualiser();
            fiche.SetBrowseContext(BrowseContext);
            fiche.LoadData(Reference, false, "");
        }
    }
}
