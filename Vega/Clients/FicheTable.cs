using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using RepCommon;
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateRecord;

namespace Clients
{
    /// <summary>
    /// La fiche d'une ligne d'une table : un champ de saisie par colonne
    /// </summary>
    public class FicheTable : BrowseRecordFormTemplate
    {
        protected readonly string Table;
        protected readonly TableLayoutPanel Champs = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
        private readonly string _Lien;
        private readonly List<Control> _Saisies = new List<Control>();
        private readonly List<Control> _Montants = new List<Control>();

        /// <summary>
        /// Lien : la colonne qui prend à la création la première valeur du contexte de la liste (ou null) ;
        /// Definitions : la colonne, le libellé et la valeur par défaut de chaque champ ("false" ou "true" : une colonne
        /// oui/non, une case à cocher ; un nombre : un montant, saisi dans la culture du programme)
        /// </summary>
        public FicheTable(string Titre, string Table, string Lien, params string[] Definitions)
        {
            Text = LoadPack.Translate(Titre);
            this.Table = Table;
            _Lien = Lien;
            for (int i = 0; i < Definitions.Length; i += 3)
            {
                _Saisies.Add(bool.TryParse(Definitions[i + 2], out bool oui) ? Ajoute(Definitions[i + 1], new CheckBox { Name = Definitions[i], Checked = oui })
                    : AjouteChamp(Definitions[i], Definitions[i + 1], Definitions[i + 2]));
                if (decimal.TryParse(Definitions[i + 2], NumberStyles.Number, CultureInfo.InvariantCulture, out _))
                    _Montants.Add(_Saisies.Last());
            }
            Controls.Add(Champs);
        }

        protected TextBox AjouteChamp(string Nom, string Libelle, string Defaut = "")
        {
            return Ajoute(Libelle, new TextBox { Name = Nom, Text = Defaut, Width = 300 });
        }

        private T Ajoute<T>(string Libelle, T Saisie) where T : Control
        {
            Champs.Controls.Add(new Label { Text = LoadPack.Translate(Libelle), AutoSize = true });
            Champs.Controls.Add(Saisie);
            return Saisie;
        }

        /// <summary>
        /// Le conteneur des onglets que les modules ajoutent à la fiche
        /// </summary>
        protected void AjouteOnglets()
        {
            TabControl onglets = new TabControl { Name = "vTabFormConteneur", Dock = DockStyle.Fill };
            Controls.Add(onglets);
            onglets.BringToFront();
        }

        /// <summary>
        /// Les colonnes, en texte dans la culture du programme, de chaque ligne de la requête
        /// </summary>
        public static void Lire(string Sql, Action<string[]> PerRow)
        {
            new ContexteFrontEnd(new ProgressTraitment()).SQLReader(Sql, r => PerRow(Enumerable.Range(0, r.DataReader.FieldCount)
                .Select(i => r.DataReader.IsDBNull(i) ? "" : Convert.ToString(r.DataReader.GetValue(i), LoadPack.CurrentCulture)).ToArray()));
        }

        protected override void Charger()
        {
            if (Reference != "")
                Lire("SELECT " + string.Join(", ", _Saisies.Select(s => s.Name)) + " FROM " + Table + " WHERE no_" + Table + " = '" + StringSQL.AddSlash(Reference) + "'", ligne =>
                {
                    for (int i = 0; i < ligne.Length; i++)
                        if (_Saisies[i] is CheckBox oui)
                            oui.Checked = bool.Parse(ligne[i]);
                        else
                            _Saisies[i].Text = ligne[i];
                });
        }

        protected override Instructions Enregistrer()
        {
            // Une clé (no_…) vide est NULL ; un montant se lit dans la culture du programme
            List<Field> champs = _Saisies.Select(s => s is CheckBox oui ? new Field(s.Name, oui.Checked) : new Field(s.Name, s.Name.StartsWith("no_") && s.Text == "" ? null
                : _Montants.Contains(s) && decimal.TryParse(s.Text, NumberStyles.Number, LoadPack.CurrentCulture, out decimal montant) ? montant : (object)s.Text)).ToList();
            if (Reference != "")
                return new Instructions { new InstructionUpdate(Table, champs.ToArray(), Reference) };
            if (_Lien != null)
                champs.Add(new Field(_Lien, Convert.ToString(BrowseContext[0])));
            return new Instructions { new InstructionInsert(Table, champs.ToArray()) };
        }

        protected override void Enregistre(NoReturns Retour)
        {
            if (Reference == "")
                Reference = Retour.ReturnNoReturn(Table).Value;
        }
    }

    /// <summary>
    /// La fiche d'un membre du client (contexte : le client)
    /// </summary>
    public class MembreModif : FicheTable
    {
        public MembreModif() : base("Fiche membre", "membre", "no_familleclient", "nom", "Nom", "", "prenom", "Prénom", "", "mail", "Mail", "")
        {
            AjouteOnglets();
        }

        protected override void Charger()
        {
            base.Charger();
            if (Reference != "")
                OngletClient.LierTous(this, true, Reference);
        }
    }
}
