/*
 * Sets one address field to the same typed value for every client id given. The combo shows the
 * translated labels from _Champs, whose odd entries are labels and whose even entries are column
 * names. Apply sends one conditional update per client to the replicator, and the window closes
 * when the action completes.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using RepGestionBase.Replication;

namespace Clients.Masse
{
    /// <summary>
    /// Donne une même valeur à un champ de l'adresse des clients choisis
    /// </summary>
    public class ModificationMassif : VForm
    {
        /// <summary>
        /// Pairs of column name then label, so combo index i maps to column _Champs[i * 2]; index 2
        /// (Ville) gives ville.
        /// </summary>
        private static readonly string[] _Champs = { "adresse1", "Adresse", "code_postal", "Code postal", "ville", "Ville", "tel1", "Téléphone" };

        public ModificationMassif(string[] No_Clients)
        {
            Text = LoadPack.Translate("Modification massive des clients");
            ClientSize = new Size(420, 130);
            ComboBox champ = new ComboBox { Name = "Champ", DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
            champ.Items.AddRange(_Champs.Where((c, i) => i % 2 == 1).Select(LoadPack.Translate).ToArray());
            champ.SelectedIndex = 0;
            TextBox valeur = new TextBox { Name = "Valeur", Width = 200 };
            Button appliquer = new Button { Name = "Appliquer", Text = LoadPack.Translate("A&ppliquer"), AutoSize = true };
            appliquer.Click += (sender, e) =>
            {
                Instructions instructions = new Instructions();
                // Each update targets the address row that the client's familleclient row points
                // to, with the client id passed as a field for {0}.
                foreach (string client in No_Clients)
                    instructions.Add(new InstructionUpdateWithCondition("adresses", new[] { new Field(_Champs[champ.SelectedIndex * 2], valeur.Text) },
                        "no_adresses = (SELECT no_adresses FROM familleclient WHERE no_familleclient = '{0}')", new[] { new Field("no_familleclient", client) }));
                SGBDM.Action(this, ctx => ctx.SendToReplicateur(instructions), traitment => Close(), null, Text);
            };
            FlowLayoutPanel panneau = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panneau.Controls.Add(new Label { Text = LoadPack.StringFormat("{0} clients choisis", No_Clients.Length), AutoSize = true });
            panneau.SetFlowBreak(panneau.Controls[0], true);
            panneau.Controls.AddRange(new Control[] { champ, valeur, appliquer });
            Controls.Add(panneau);
        }
    }
}
