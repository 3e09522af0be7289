/*
 * These are the blocks of the mailing wizard. Each constructor lays out its inputs through Ajoute,
 * as label and input pairs in a two-column table. ChargeMetier stores the MetierMailing and calls
 * the block's Charge, which copies business values into the controls. ValideMetier copies edited
 * values back. BlockListeClient fetches its clients again on every load. BlockBons writes new
 * vouchers straight into the Bons list and redraws it, so it needs no ValideMetier of its own.
 */
using System;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using norteRo.Metier.Client;
using TemplateObjet;
using TemplateRecord.Block;

namespace Mailing
{
    /// <summary>
    /// Un bloc de l'assistant de publipostage : ses saisies l'une sous l'autre, chacune précédée de son libellé
    /// </summary>
    public abstract class BlockMailingBase : UserControl, IBlock
    {
        /// <summary>
        /// This is set only by ChargeMetier and is null before then, so Charge, ValideMetier and
        /// the voucher button need ChargeMetier to have run first.
        /// </summary>
        protected MetierMailing _Mailing;
        /// <summary>
        /// With two columns the table fills row by row: each Ajoute puts the label in column 0 and
        /// the input in column 1, in call order.
        /// </summary>
        private readonly TableLayoutPanel _Table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };

        protected BlockMailingBase()
        {
            Controls.Add(_Table);
        }

        /// <summary>
        /// The input is returned so that constructors can store it in a field in the same
        /// statement.
        /// </summary>
        protected T Ajoute<T>(string Libelle, T Saisie) where T : Control
        {
            _Table.Controls.Add(new Label { Text = LoadPack.Translate(Libelle), AutoSize = true });
            _Table.Controls.Add(Saisie);
            return Saisie;
        }

        public void ChargeMetier(object Metier)
        {
            // The cast throws if Metier is not a MetierMailing.
            _Mailing = (MetierMailing)Metier;
            Charge();
        }

        protected abstract void Charge();

        /// <summary>
        /// By default nothing is written back. Blocks that only display data, or that change the
        /// business object directly, keep this empty version.
        /// </summary>
        public virtual void ValideMetier()
        {
        }
    }

    /// <summary>
    /// L'en-tête de la campagne et les filtres qui choisissent ses clients
    /// </summary>
    public class BlockEntMailing : BlockMailingBase
    {
        private readonly TextBox _Libelle, _FiltreNom;
        private readonly CheckBox _AvecMail;

        public BlockEntMailing()
        {
            _Libelle = Ajoute("Libellé", new TextBox { Name = "vTLibelle", Width = 300 });
            _FiltreNom = Ajoute("Nom des clients commençant par", new TextBox { Name = "vTFiltreNom", Width = 300 });
            _AvecMail = Ajoute("Clients ayant une adresse électronique", new CheckBox { Name = "vCAvecMail" });
        }

        protected override void Charge()
        {
            _Libelle.Text = _Mailing.Libelle;
            _FiltreNom.Text = _Mailing.FiltreNom;
            _AvecMail.Checked = _Mailing.FiltreAvecMail;
        }

        public override void ValideMetier()
        {
            _Mailing.Libelle = _Libelle.Text;
            _Mailing.FiltreNom = _FiltreNom.Text;
            _Mailing.FiltreAvecMail = _AvecMail.Checked;
        }
    }

    /// <summary>
    /// Les clients que choisissent les filtres de la campagne
    /// </summary>
    public class BlockListeClient : BlockMailingBase
    {
        private readonly ListView _Clients = new ListView { Name = "vLClients", View = View.Details, Width = 500, Height = 400 };

        public BlockListeClient()
        {
            _Clients.Columns.Add(LoadPack.Translate("Nom"), 150);
            _Clients.Columns.Add(LoadPack.Translate("Prénom"), 150);
            _Clients.Columns.Add(LoadPack.Translate("Adresse électronique"), 180);
            Ajoute("Clients", _Clients);
        }

        protected override void Charge()
        {
            _Clients.Items.Clear();
            // A fresh ContexteFrontEnd and ProgressTraitment are built for each load, and the list
            // is cleared and refilled every time Charge runs.
            foreach (MetierMailing.Client client in _Mailing.ListeClients(new ContexteFrontEnd(new ProgressTraitment())))
                _Clients.Items.Add(new ListViewItem(new[] { client.Nom, client.Prenom, client.Mail }));
        }
    }

    /// <summary>
    /// Les bons de remise de la campagne : un bon de chaque sorte par client
    /// </summary>
    public class BlockBons : BlockMailingBase
    {
        private readonly ListBox _Bons = new ListBox { Name = "vLBons", Width = 300 };
        private readonly NumericUpDown _Montant = new NumericUpDown { Name = "vNMontant", DecimalPlaces = 2, Maximum = 100000 };
        private readonly DateTimePicker _DateFin = new DateTimePicker { Name = "vDDateFin", Format = DateTimePickerFormat.Short };

        public BlockBons()
        {
            Ajoute("Bons", _Bons);
            Ajoute("Montant", _Montant);
            Ajoute("Valable jusqu'au", _DateFin);
            // The empty label leaves column 0 blank, so the button lines up under the inputs.
            Button ajouter = Ajoute("", new Button { Name = "vBAjouterBon", Text = LoadPack.Translate("Ajouter le bon"), AutoSize = true });
            ajouter.Click += (sender, e) =>
            {
                // The amount has two decimals and runs from 0 to 100000. Taking Date drops the
                // picker's time of day. Charge then redraws the list with the new voucher.
                _Mailing.Bons.Add(new MetierMailing.Bon { Montant = _Montant.Value, DateFin = _DateFin.Value.Date });
                Charge();
            };
        }

        protected override void Charge()
        {
            _Bons.Items.Clear();
            // This formats with LoadPack.CurrentCulture. Under fr-FR, an amount of 1234.5 shows as
            // "1 234,50 jusqu'au" followed by the short date.
            foreach (MetierMailing.Bon bon in _Mailing.Bons)
                _Bons.Items.Add(LoadPack.StringFormat("{0:n2} jusqu'au {1:d}", bon.Montant, bon.DateFin));
        }
    }

    /// <summary>
    /// Le message envoyé aux clients de la campagne
    /// </summary>
    public class BlockMailing : BlockMailingBase
    {
        private readonly TextBox _Sujet = new TextBox { Name = "vTSujet", Width = 400 };
        private readonly TextBox _Message = new TextBox { Name = "vTMessage", Multiline = true, Width = 400, Height = 250 };

        public BlockMailing()
        {
            Ajoute("Sujet", _Sujet);
            Ajoute("Message", _Message);
        }

        protected override void Charge()
        {
            _Sujet.Text = _Mailing.Sujet;
            _Message.Text = _Mailing.Message;
        }

        public override void ValideMetier()
        {
            _Mailing.Sujet = _Sujet.Text;
            _Mailing.Message = _Message.Text;
        }
    }
}
