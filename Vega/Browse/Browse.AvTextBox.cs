/*
 * Builds a SELECT from the Sql* properties, makes one 150-pixel column per listed field, and fills
 * one row per record. EndUpdate runs the read only when reading is active and both table and
 * columns are set. _SelectReference, given beforehand, picks the row to select after the read.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using RepGestionSQL;
using Listes;
using TemplateObjet;

namespace Browse
{
    /// <summary>
    /// Une grille de lignes lues en SQL : colonnes SqlAddColSelect de SqlAddTable, référence SqlChampDeReference
    /// </summary>
    public partial class Browse
    {
        private string _SelectReference = "";

        public string SqlAddLibre { get; set; } = "";
        public string SqlAddOrder { get; set; } = "";
        public int SqlLimite { get; set; }
        public int Pmax { get; set; } = 1000;
        public bool DesActiveFiltre { get; set; }
        public bool SqlUseDistinct { get; set; }
        public bool ActiveLimite { get; set; }
        public bool ActiveRecherche { get; set; }

        /// <summary>
        /// La référence de la ligne sélectionnée ("" : aucune) ; donnée avant la lecture, elle sélectionne sa ligne
        /// </summary>
        public string SelectReference
        {
            // Reading gives the current row's reference, not the stored _SelectReference, which
            // only steers selection after the next read.
            get { return (string)ChampDeReference ?? ""; }
            set { _SelectReference = value ?? ""; }
        }

        public void BeginUpdate()
        {
        }

        /// <summary>
        /// Fin de la mise à jour : relit les lignes si la lecture est active
        /// </summary>
        public void EndUpdate()
        {
            if (ActiveLecture && SqlAddTable != "" && SqlAddColSelect != "")
                Lecture();
        }

        private void Lecture()
        {
            string[] colonnes = SqlAddColSelect.Split(',').Select(c => c.Trim()).ToArray();
            // The reference field comes after the selected columns, and an empty literal holds
            // that place when there is none. With columns "nom, code_magasin", reference
            // "no_magasin" and table "magasin", this gives SELECT nom, code_magasin, no_magasin
            // FROM magasin.
            string sql = string.Format("SELECT {0}{1}, {2} FROM {3}", SqlUseDistinct ? "DISTINCT " : "", SqlAddColSelect, SqlChampDeReference == "" ? "''" : SqlChampDeReference, SqlAddTable);
            if (SqlAddWhere != "")
                sql += " WHERE " + SqlAddWhere;
            // SqlAddLibre is appended as is, after any WHERE clause and before ORDER BY.
            sql += " " + SqlAddLibre;
            if (SqlAddOrder != "")
                sql += " ORDER BY " + SqlAddOrder;
            // SqlLimite applies only when ActiveLimite is on and the value is positive; otherwise
            // Pmax is used, which is 1000 by default.
            sql += " LIMIT " + (ActiveLimite && SqlLimite > 0 ? SqlLimite : Pmax);
            Items.Clear();
            Columns.Clear();
            foreach (string colonne in colonnes)
                Columns.Add(new BColumnHeader { Text = colonne, Width = 150 });
            new SQLDirectReader(SGBDM.ListeConnexions, sql).OnData((reader, result) =>
            {
                while (result.DataReader.Read())
                {
                    // Index colonnes.Length is the reference cell, since it follows the selected
                    // fields.
                    BListViewItem item = new BListViewItem(colonnes.Length) { Reference = result.DataReader.GetString(colonnes.Length).Trim() };
                    for (int i = 0; i < colonnes.Length; i++)
                        item.data[i].Text = result.DataReader.GetString(i).Trim();
                    Items.Add(item);
                }
            }).Execute(new ProgressTraitment());
            Affiche();
            // FindIndex yields -1 when no row matches, and that value is assigned as is.
            Selected = Items.FindIndex(i => (string)i.Reference == _SelectReference);
        }
    }
}
