using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using Listes;
using RepGestionSQL;
using TemplateObjet;

namespace Browse
{
    /// <summary>
    /// Une liste lue en SQL : SELECT les ChampSQL des colonnes, la clé SqlChampDeReference puis SqlAddColSelect
    /// FROM SqlAddTable [WHERE SqlAddWhere] ; la clé de chaque ligne est sa cellule qui suit les colonnes
    /// </summary>
    public partial class Browse : BListView
    {
        public string SqlAddColSelect { get; set; } = "";
        public string SqlAddTable { get; set; } = "";
        public string SqlAddWhere { get; set; } = "";
        public string SqlChampDeReference { get; set; } = "";
        public string GuidBrowse { get; set; } = "";
        public string SQLLien { get; set; } = "";
        public bool SupportLocalization { get; set; }
        public bool ActiveLecture { get; set; } = true;

        /// <summary>
        /// La fenêtre de saisie d'une ligne ("Espace.Type, Assemblage"), créée avec la clé de la ligne ("" : création)
        /// </summary>
        public string TypeFormSaisie { get; set; } = "";

        public Button BCreer { get; set; }
        public Button BLien { get; set; }
        public Button BModifier { get; set; }
        public Button BSelect { get; set; }
        public Button BSupprimer { get; set; }
        public object LinkedTabForms { get; set; }

        /// <summary>
        /// Appelé pour chaque ligne lue, juste ajoutée à la fin des lignes
        /// </summary>
        public PTransformeGT procGT;

        public ContextMenu MBrowse { get; } = new ContextMenu();

        /// <summary>
        /// Les lignes viennent d'être relues
        /// </summary>
        public event EventBrowse ApresConstructionListe;

        public Browse()
        {
            ContextMenu = MBrowse;
        }

        /// <summary>
        /// Relit les lignes et garde la ligne choisie (sinon la première)
        /// </summary>
        public void GeneListe()
        {
            string cle = Convert.ToString(ChampDeReference);
            BrowseColumnHeader[] colonnes = Columns.OfType<BrowseColumnHeader>().ToArray();
            string champs = string.Join(", ", Columns.Select(c => c is BrowseColumnHeader b && !string.IsNullOrEmpty(b.ChampSQL) ? b.ChampSQL : "''"));
            string sql = string.Format("SELECT {0}, {1}{2} FROM {3}{4} ORDER BY 1", champs, SqlChampDeReference, SqlAddColSelect == "" ? "" : ", " + SqlAddColSelect,
                SqlAddTable, string.IsNullOrEmpty(SqlAddWhere) ? "" : " WHERE " + SqlAddWhere);
            BListViewItemCollection lignes = new BListViewItemCollection();
            SQLDirectReader lecteur = new SQLDirectReader(SGBDM.ListeConnexions, sql);
            lecteur.DatasTraitment += (Reader, Resultat) =>
            {
                for (int l = 0; Resultat.DataReader.Read(); l++)
                {
                    BListViewItem ligne = new BListViewItem(Resultat.DataReader.FieldCount);
                    for (int i = 0; i < Resultat.DataReader.FieldCount; i++)
                        ligne.data[i].donnee = Resultat.DataReader.GetString(i);
                    lignes.Add(ligne);
                    procGT?.Invoke(Resultat.DataReader, l, colonnes, lignes, ligne);
                }
            };
            lecteur.Execute(new ProgressTraitment());
            Items = lignes;
            int choisie = lignes.FindIndex(l => Convert.ToString(l.data[Columns.Count].donnee) == cle);
            ForceSelection(choisie >= 0 ? choisie : lignes.Count > 0 ? 0 : -1);
            ApresConstructionListe?.Invoke(this, new EventBrowseArgs());
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            (BSelect ?? BModifier)?.PerformClick();
        }
    }
}
