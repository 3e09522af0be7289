/*
 * Shows the clients of familleclient with their address, or only the given ids. A code typed in
 * the box and confirmed with Enter goes to a QueVeuxTuTA search, and the list is reread when that
 * search completes. The Actions button pops up menu items from PluginSelectClient, which get the
 * selected references and a refresh callback. Tabs placed by PluginWindowsAddonTab are relinked to
 * the selected client whenever the selection changes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using DesignProgress;
using LectureCodeBarres;
using LoadResources;
using PlugIns;
using RepCommon;

namespace Clients
{
    /// <summary>
    /// La liste des clients (ou de ceux qu'on lui donne), la lecture d'un code, les actions sur les clients choisis,
    /// et les onglets que les modules ajoutent, liés au client sélectionné
    /// </summary>
    public class ListeClients : VForm
    {
        /// <summary>
        /// The LEFT JOIN keeps clients that have no address, with their address columns left empty.
        /// </summary>
        private readonly ListeTable _Clients = new ListeTable("Clients", "familleclient f LEFT JOIN adresses a ON a.no_adresses = f.no_adresses", "f.no_familleclient", typeof(ClientsModif),
            "f.libelle", "Client", "a.code_postal", "Code postal", "a.ville", "Ville", "a.tel1", "Téléphone") { Name = "Clients", Dock = DockStyle.Top, Height = 250 };
        private readonly TextBox _Code = new TextBox { Name = "Code", Width = 200 };

        public ListeClients() : this(null)
        {
        }

        public ListeClients(string[] No_Clients)
        {
            Text = LoadPack.Translate("Fiche clients");
            ClientSize = new Size(800, 600);
            // Each id is escaped with AddSlash and quoted, so ids 3 and 7 give f.no_familleclient
            // IN ('3', '7').
            if (No_Clients != null)
                _Clients.Liste.SqlAddWhere = "f.no_familleclient IN (" + string.Join(", ", No_Clients.Select(n => "'" + StringSQL.AddSlash(n) + "'")) + ")";
            FlowLayoutPanel lecture = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            lecture.Controls.Add(new Label { Text = LoadPack.Translate("Code ou carte :"), AutoSize = true });
            lecture.Controls.Add(_Code);
            _Code.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                    LectureCode(_Code.Text);
            };
            Button actions = _Clients.Bouton("Actions", "&Actions");
            actions.ContextMenuStrip = new ContextMenuStrip();
            actions.ContextMenuStrip.Items.AddRange(PluginSelectClient.Actions(this, () => _Clients.Liste.SelectedReferences, _Clients.Liste.Actualiser));
            actions.Click += (sender, e) => actions.ContextMenuStrip.Show(actions, 0, actions.Height);
            TabControl onglets = new TabControl { Name = "conteneurTabForm", Dock = DockStyle.Fill };
            // The controls are added in this order so that, when docking, the code row sits at the
            // very top, the list comes below it and the tabs fill the rest.
            Controls.Add(onglets);
            Controls.Add(_Clients);
            Controls.Add(lecture);
            // With no selection ChampDeReference is null, so the tabs get "0", which OngletClient
            // treats as no client and for which it disables creation.
            _Clients.Liste.SelectedChanged += (sender, e) => OngletClient.LierTous(onglets, false, (string)_Clients.Liste.ChampDeReference ?? "0");
            PluginWindowsAddonTab.PlaceTabs(this);
        }

        /// <summary>
        /// Confie le code lu ou saisi aux traitements des modules ; la liste est relue quand il est résolu
        /// </summary>
        public void LectureCode(string Code)
        {
            QueVeuxTuTA queVeuxTu = new QueVeuxTuTA { ChampRecherche = Code, Action = QueVeuxTu.TAction.Recherche, _Control = _Code };
            // The list is refreshed at completion whatever Error holds.
            queVeuxTu.TraitmentCompleteEventHandler = (Traitment Source, Exception Error, ref bool ExceptionHandled) => _Clients.Liste.Actualiser();
            if (!queVeuxTu.Lancer())
                MessageBox.Show(this, LoadPack.Translate("Aucun client ne correspond à ce code"), Text);
        }
    }
}
