using System;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using RepGestionSQL;
using TemplateObjet;

namespace Browse
{
    /// <summary>
    /// Une grille de lignes lues en SQL : colonnes SqlAddColSelect de SqlAddTable, référence SqlChampDeReference
    /// </summary>
    public partial class Browse : UserControl
    {
        private readonly ListView _Liste = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private string _SelectReference = "";

        public Browse()
        {
            Controls.Add(_Liste);
            _Liste.DoubleClick += (sender, e) => OnDoubleClick(e);
        }

        public string SqlAddColSelect { get; set; } = "";
        public string SqlAddLibre { get; set; } = "";
        public string SqlAddOrder { get; set; } = "";
        public string SqlAddTable { get; set; } = "";
        public string SqlAddWhere { get; set; } = "";
        public string SqlChampDeReference { get; set; } = "";
        public string GuidBrowse { get; set; } = "";
        public int SqlLimite { get; set; }
        public int Pmax { get; set; } = 1000;
        public bool ActiveLecture { get; set; }
        public bool DesActiveFiltre { get; set; }
        public bool SqlUseDistinct { get; set; }
        public bool ActiveLimite { get; set; }
        public bool ActiveRecherche { get; set; }

        /// <summary>
        /// La référence de la ligne sélectionnée ("" : aucune) ; donnée avant la lecture, elle sélectionne sa ligne
        /// </summary>
        public string SelectReference
        {
            get { return _Liste.SelectedItems.Count > 0 ? (string)_Liste.SelectedItems[0].Tag : ""; }
            set { _SelectReference = value ?? ""; }
        }

        public void BeginUpdate()
        {
            _Liste.BeginUpdate();
        }

        /// <summary>
        /// Fin de la mise à jour : relit les lignes si la lecture est active
        /// </summary>
        public void EndUpdate()
        {
            if (ActiveLecture && SqlAddTable != "" && SqlAddColSelect != "")
                Lecture();
            _Liste.EndUpdate();
        }

        private void Lecture()
        {
            string[] colonnes = SqlAddColSelect.Split(',').Select(c => c.Trim()).ToArray();
            string sql = string.Format("SELECT {0}{1}, {2} FROM {3}", SqlUseDistinct ? "DISTINCT " : "", SqlAddColSelect, SqlChampDeReference == "" ? "''" : SqlChampDeReference, SqlAddTable);
            if (SqlAddWhere != "")
                sql += " WHERE " + SqlAddWhere;
            sql += " " + SqlAddLibre;
            if (SqlAddOrder != "")
                sql += " ORDER BY " + SqlAddOrder;
            sql += " LIMIT " + (ActiveLimite && SqlLimite > 0 ? SqlLimite : Pmax);
            _Liste.Items.Clear();
            _Liste.Columns.Clear();
            foreach (string colonne in colonnes)
                _Liste.Columns.Add(colonne, 150);
            new SQLDirectReader(SGBDM.ListeConnexions, sql).OnData((reader, result) =>
            {
                while (result.DataReader.Read())
                {
                    ListViewItem item = new ListViewItem(result.DataReader.GetString(0).Trim()) { Tag = result.DataReader.GetString(colonnes.Length).Trim() };
                    for (int i = 1; i < colonnes.Length; i++)
                        item.SubItems.Add(result.DataReader.GetString(i).Trim());
                    item.Selected = (string)item.Tag == _SelectReference;
                    _Liste.Items.Add(item);
                }
            }).Execute(new ProgressTraitment());
        }
    }
}
