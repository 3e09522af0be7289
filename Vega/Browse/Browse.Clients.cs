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
    public partial class Browse
    {
        /// <summary>
        /// Le contexte donné aux fiches ouvertes par la liste
        /// </summary>
        public object[] BrowseContext { get; set; } = new object[0];

        /// <summary>
        /// Les références des lignes sélectionnées
        /// </summary>
        public string[] SelectedReferences => GetMultiSelect().Select(i => (string)Items[i].Reference).ToArray();

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (BCreer != null)
                BCreer.Click += (sender, a) => Saisie("");
            if (BModifier != null)
                BModifier.Click += (sender, a) => Saisie((string)ChampDeReference);
            if (Columns.OfType<BrowseColumnHeader>().Any() && ActiveLecture)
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
