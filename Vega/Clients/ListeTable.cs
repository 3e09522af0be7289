using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using Browse;
using LoadResources;

namespace Clients
{
    /// <summary>
    /// La liste des lignes d'une table et, si une fiche les modifie, les boutons Créer et Modifier
    /// </summary>
    public class ListeTable : UserControl
    {
        public readonly Browse.Browse Liste = new Browse.Browse { Name = "Liste", Dock = DockStyle.Fill };
        public readonly FlowLayoutPanel Boutons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };

        /// <summary>
        /// Colonnes : l'expression SQL puis le titre de chaque colonne ; Fiche : la fiche (IBrowseRecordFormTemplate) des lignes, ou null
        /// </summary>
        public ListeTable(string Titre, string Table, string Reference, Type Fiche, params string[] Colonnes)
        {
            Text = LoadPack.Translate(Titre);
            Liste.SqlAddTable = Table;
            Liste.SqlChampDeReference = Reference;
            for (int i = 0; i < Colonnes.Length; i += 2)
                Liste.Columns.Add(new BrowseColumnHeader { ChampSQL = Colonnes[i], Text = LoadPack.Translate(Colonnes[i + 1]), Width = 150, ListView = Liste });
            if (Fiche != null)
            {
                Liste.TypeFormSaisie = Fiche.AssemblyQualifiedName;
                Liste.BCreer = Bouton("Creer", "&Créer");
                Liste.BModifier = Bouton("Modifier", "&Modifier");
            }
            Controls.Add(Liste);
            Controls.Add(Boutons);
        }

        public Button Bouton(string Nom, string Texte)
        {
            Button bouton = new Button { Name = Nom, Text = LoadPack.Translate(Texte), AutoSize = true };
            Boutons.Controls.Add(bouton);
            return bouton;
        }
    }

    /// <summary>
    /// Une fenêtre qui montre une liste
    /// </summary>
    public class FenetreListe : VForm
    {
        public FenetreListe(ListeTable Table)
        {
            Text = Table.Text;
            ClientSize = new Size(640, 420);
            Table.Dock = DockStyle.Fill;
            Controls.Add(Table);
        }
    }

    /// <summary>
    /// Le solde de chaque client : la somme des montants des comptes achats de ses membres
    /// </summary>
    public class BalanceClients : FenetreListe
    {
        public BalanceClients() : base(new ListeTable("Balance clients", "familleclient f", "f.no_familleclient", null, "f.libelle", "Client",
            "(SELECT COALESCE(sum(ca.montant), 0) FROM compteachat ca JOIN membre m ON m.no_membre = ca.no_membre WHERE m.no_familleclient = f.no_familleclient)", "Solde"))
        {
        }
    }
}
