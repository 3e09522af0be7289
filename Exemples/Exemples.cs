/*
 * Builds a small window with a store search and a report-definition chooser, plus a label that
 * reports the store picked or the definition selected. The three controls are added only from the
 * connection event, because they read the database. Main wires that event to Montre and starts the
 * connection once the window is shown. The connection is closed when the window's message loop
 * returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using AvTextBox;
using ExeDirect;
using MReportDesigner.Manager;
using norteRo.Metier.BaseSetup;

namespace Exemples
{
    /// <summary>
    /// Un contrôle de recherche des magasins : par nom ou code, référence no_magasin
    /// </summary>
    public class RechercheMagasin : AvAbstractRecherche
    {
        public RechercheMagasin()
        {
            _Titre = "Magasins";
            _Table = "magasin";
            _Champ = "nom, code_magasin";
            _RefInterne = "no_magasin";
            _SQLAddCondition = "AND quarantaine = 0";
            _SqlAddTable = "magasin";
            _SqlAddColSelect = "nom, code_magasin";
            _SqlAddWhere = "quarantaine = 0";
            _SqlAddOrder = "nom";
            _SqlChampDeReference = "no_magasin";
            // Each proposal shows the first two values read, trimmed, as "first (second)", for
            // example "Nord (12)".
            ProStyle = (Params, Contexte, Valeurs) => string.Format("{0} ({1})", Convert.ToString(Valeurs[0]).Trim(), Convert.ToString(Valeurs[1]).Trim());
        }
    }

    /// <summary>
    /// Une petite fenêtre : la recherche d'un magasin et le choix d'une définition de rapport (première page de l'assistant du concepteur)
    /// </summary>
    public class FenetreExemples : Form
    {
        public readonly RechercheMagasin Recherche = new RechercheMagasin { Location = new Point(10, 10), Width = 300 };
        public readonly DefinitionsControl Definitions = new DefinitionsControl
        {
            Location = new Point(10, 70), Size = new Size(600, 380), CanCreateManagedReport = true,
            CategoriesHandled = MetierDefinitions.Category.MReport | MetierDefinitions.Category.ManagedReport
        };
        public readonly Label Choix = new Label { Location = new Point(10, 40), Width = 600 };

        public FenetreExemples()
        {
            Text = "Exemples";
            ClientSize = new Size(620, 460);
            WindowsManager.Manager.SetMainWindow(this);
            Recherche.DataValidated += (sender, e) => Choix.Text = "Magasin n° " + Recherche.Choix;
            // A null SelectedDefinition is reported as a new analysis; otherwise the label shows
            // the definition's descriptor label.
            Definitions.SelectedDefinitions += (source, args) => Choix.Text = args.SelectedDefinition == null ? "Nouvelle analyse" : "Définition : " + args.SelectedDefinition.Descripteur.Libelle;
        }

        /// <summary>
        /// Une fois connecté : les contrôles lisent la base
        /// </summary>
        public void Montre()
        {
            // Runs from the connection event rather than the constructor, so the controls are only
            // added once the database can be read.
            Controls.AddRange(new Control[] { Recherche, Choix, Definitions });
        }

        [STAThread]
        public static void Main()
        {
            FenetreExemples fenetre = new FenetreExemples();
            Connexion connexion = new Connexion(fenetre);
            connexion.EvConnection += (sender, e) => fenetre.Montre();
            fenetre.Shown += delegate { connexion.Connect(); };
            Application.Run(fenetre);
            // Reached only after Application.Run returns, once the window has closed.
            connexion.Close();
        }
    }
}
