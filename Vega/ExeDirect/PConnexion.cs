/*
 * A fixed-size modal login dialog that collects a user name, password, replicator address and port
 * as raw text. Every label and button caption goes through LoadPack.Translate. The caller sets the
 * four properties to prefill the fields, shows the form and reads them back. OK and Cancel close
 * it with the matching DialogResult, and the Enter and Escape keys trigger them.
 */
using System.Drawing;
using System.Windows.Forms;
using LoadResources;

namespace ExeDirect
{
    /// <summary>
    /// La demande de connexion : utilisateur, mot de passe et, si vides, l'adresse et le port des paramètres
    /// </summary>
    public class PConnexion : Form
    {
        private readonly TextBox _Login = new TextBox();
        private readonly TextBox _MotPasse = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox _Adresse = new TextBox();
        private readonly TextBox _Port = new TextBox();

        /// <summary>
        /// Each property reads and writes its TextBox's Text directly; the port stays a string, so
        /// any parsing is left to the caller.
        /// </summary>
        public string Login { get => _Login.Text; set => _Login.Text = value; }
        public string MotPasse { get => _MotPasse.Text; set => _MotPasse.Text = value; }
        public string Adresse { get => _Adresse.Text; set => _Adresse.Text = value; }
        public string Port { get => _Port.Text; set => _Port.Text = value; }

        public PConnexion()
        {
            Text = LoadPack.Translate("Connexion");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 170);
            // With two columns, each Add call places a label and then its field, so the grid fills
            // one label/field pair per row. The two buttons then share the last row.
            TableLayoutPanel grille = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            Add(grille, "Utilisateur", _Login);
            Add(grille, "Mot de passe", _MotPasse);
            Add(grille, "Adresse du réplicateur", _Adresse);
            Add(grille, "Port", _Port);
            Button ok = new Button { Text = LoadPack.Translate("Connexion"), DialogResult = DialogResult.OK };
            Button annuler = new Button { Text = LoadPack.Translate("Annuler"), DialogResult = DialogResult.Cancel };
            grille.Controls.Add(ok);
            grille.Controls.Add(annuler);
            Controls.Add(grille);
            AcceptButton = ok;
            CancelButton = annuler;
        }

        /// <summary>
        /// The label text given is a translation key; every field gets the same width of 180.
        /// </summary>
        private static void Add(TableLayoutPanel Grille, string Label, TextBox Champ)
        {
            Champ.Width = 180;
            Grille.Controls.Add(new Label { Text = LoadPack.Translate(Label), AutoSize = true, Anchor = AnchorStyles.Left });
            Grille.Controls.Add(Champ);
        }
    }
}
