/*
 * Edits the XML filter of a FrontEndFilterComponent one criterion at a time. OnLoad fills the left
 * list with the input axes that the component does not exclude. Selecting one runs LitValeurs,
 * which reads that column's keys and labels from the database and checks the keys already stored
 * for it. Each check change then runs Ecrit, which replaces that criterion in the component's
 * XMLFilter with the keys now checked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace ExtractionWindow
{
    /// <summary>
    /// L'édition d'un filtre : à gauche les critères (les axes que n'exclut pas le composant), à droite les valeurs à cocher
    /// </summary>
    public partial class FiltersControl : UserControl
    {
        private readonly ListBox _Criteres = new ListBox { Dock = DockStyle.Left, Width = 150 };
        private readonly CheckedListBox _Valeurs = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private bool _Lecture;

        public FrontEndFilterComponent ExtractComponent { get; set; }
        public bool QuarantaineDisabled { get; set; }

        /// <summary>
        /// Une valeur proposée : sa clé et son libellé
        /// </summary>
        private class Valeur
        {
            public string No;
            public string Libelle;
            public override string ToString() => Libelle;
        }

        public FiltersControl()
        {
            Controls.Add(_Valeurs);
            Controls.Add(_Criteres);
            _Criteres.SelectedIndexChanged += (sender, e) => LitValeurs();
            // ItemCheck fires before the item's state changes, so Ecrit is posted with
            // BeginInvoke. It runs afterwards, when CheckedItems already reflects the click.
            _Valeurs.ItemCheck += (sender, e) => BeginInvoke(new MethodInvoker(Ecrit));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Nothing is listed in design mode or before a component is attached. The Contains
            // test below keeps a second load from adding an axis twice.
            if (Parametre.Params.DesignMode || ExtractComponent == null)
                return;
            foreach (ElementDeSaisie axe in Enum.GetValues(typeof(ElementDeSaisie)))
                if (axe != ElementDeSaisie.Rien && axe != ElementDeSaisie.Reserve && !ExtractComponent.ExcludeId.Contains(TagFiltre.Return(axe)) && !_Criteres.Items.Contains(axe))
                    _Criteres.Items.Add(axe);
        }

        /// <summary>
        /// Drops the three-character "no_" prefix of the key column to name its table, so
        /// no_famille reads from famille.
        /// </summary>
        private static string Table(string Colonne) => Colonne == "no_libtaille" ? "libtaille" : Colonne.Substring(3);

        private void LitValeurs()
        {
            _Lecture = true;
            _Valeurs.Items.Clear();
            if (_Criteres.SelectedItem != null)
            {
                string colonne = TagFiltre.Return((ElementDeSaisie)_Criteres.SelectedItem);
                // The stored criterion for this column, or null when LoadFromXML returns null or
                // the filter has no criterion with this Id. A null criterion leaves every value
                // unchecked.
                FrontEndFilterComponent.Critere critere = (FrontEndFilterComponent.Filtre.LoadFromXML(ExtractComponent.XMLFilter)?.Criteres ?? new System.Collections.Generic.List<FrontEndFilterComponent.Critere>()).FirstOrDefault(c => c.Id == colonne);
                // Keys and labels of every row of the criterion's table, sorted by label. Stores
                // use nom and other tables use libelle. For no_famille this is SELECT no_famille,
                // libelle FROM famille ORDER BY 2.
                SQLDirectReader lecteur = new SQLDirectReader(SGBDM.ListeConnexions, string.Format("SELECT {0}, {1} FROM {2} ORDER BY 2", colonne, colonne == "no_magasin" ? "nom" : "libelle", Table(colonne)));
                lecteur.DatasTraitment += (Reader, Resultat) =>
                {
                    while (Resultat.DataReader.Read())
                    {
                        Valeur valeur = new Valeur { No = Resultat.DataReader.GetString(0), Libelle = Resultat.DataReader.GetString(1) };
                        // la coche donnée à Items.Add, Mono ne la dessine pas sur le dernier élément
                        _Valeurs.SetItemChecked(_Valeurs.Items.Add(valeur), critere != null && critere.Valeurs.Contains(valeur.No));
                    }
                };
                lecteur.Execute(new ProgressTraitment());
            }
            _Lecture = false;
        }

        /// <summary>
        /// Écrit dans le composant les valeurs cochées du critère affiché
        /// </summary>
        private void Ecrit()
        {
            if (_Lecture || _Criteres.SelectedItem == null)
                return;
            string colonne = TagFiltre.Return((ElementDeSaisie)_Criteres.SelectedItem);
            // The stored filter is reloaded and only this column's criterion is replaced, so other
            // columns' criteria are kept. Unchecking everything stores an empty criterion, which
            // SQLFilter skips.
            FrontEndFilterComponent.Filtre filtre = FrontEndFilterComponent.Filtre.LoadFromXML(ExtractComponent.XMLFilter) ?? new FrontEndFilterComponent.Filtre();
            filtre.Criteres.RemoveAll(c => c.Id == colonne);
            filtre.Criteres.Add(new FrontEndFilterComponent.Critere { Id = colonne, Valeurs = _Valeurs.CheckedItems.Cast<Valeur>().Select(v => v.No).ToList() });
            ExtractComponent.XMLFilter = filtre.ToXml();
        }
    }
}
