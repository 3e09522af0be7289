/*
 * Edits a client (a familleclient row) together with its address and its main member, which is the
 * member with the smallest no_membre. Charger fills the fields either from the list context, on
 * creation, or from one joined query. Enregistrer turns the fields into nested insert or update
 * instructions, and Enregistre keeps the keys that the save returned. _No_Adresses and _No_Membre
 * carry state between these calls: an empty key means the row does not exist yet, so the next save
 * inserts it instead of updating it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LoadResources;
using RepCommon;
using RepGestionBase.Replication;

namespace Clients
{
    /// <summary>
    /// La fiche d'un client (familleclient) : son adresse et son membre principal (le premier). Créée avec le contexte
    /// { _, code, type de carte }, elle donne aussi à ce membre sa carte. Sa référence active est ce membre.
    /// </summary>
    public class ClientsModif : FicheTable
    {
        private readonly TextBox _Nom;
        private readonly TextBox _Prenom;
        private readonly TextBox _Adresse;
        private readonly TextBox _CodePostal;
        private readonly TextBox _Ville;
        private readonly TextBox _Tel;
        private readonly TextBox _Carte;
        /// <summary>
        /// Card type key taken from the creation context; when it is empty, the new card gets no
        /// no_typecarte field.
        /// </summary>
        private string _TypeCarte = "";
        private string _No_Adresses = "";
        private string _No_Membre = "";

        public ClientsModif() : base("Fiche client", "familleclient", null, "libelle", "Client", "")
        {
            _Nom = AjouteChamp("nom", "Nom");
            _Prenom = AjouteChamp("prenom", "Prénom");
            _Adresse = AjouteChamp("adresse1", "Adresse");
            _CodePostal = AjouteChamp("code_postal", "Code postal");
            _Ville = AjouteChamp("ville", "Ville");
            Button codes = new Button { Name = "codes_postaux", Text = LoadPack.Translate("Codes postaux…"), AutoSize = true };
            codes.Click += (sender, e) =>
            {
                using (VerifCodesPostaux choix = new VerifCodesPostaux(_CodePostal.Text, _Ville.Text))
                {
                    // The code and town are copied back whatever result the dialog returned.
                    choix.ShowDialog(FindForm());
                    _CodePostal.Text = choix.CPtoSend;
                    _Ville.Text = choix.VilleToSend;
                }
            };
            // The empty label fills the label column of the two-column grid, so the button lands
            // in the input column.
            Champs.Controls.Add(new Label());
            Champs.Controls.Add(codes);
            _Tel = AjouteChamp("tel1", "Téléphone");
            _Carte = AjouteChamp("carte", "Carte");
            // The card code is written only on creation, from the context; an update never saves
            // this field.
            _Carte.ReadOnly = true;
            AjouteOnglets();
        }

        protected override void Charger()
        {
            base.Charger();
            if (Reference == "")
            {
                // The context must hold at least three values; index 0 is not read here.
                if (BrowseContext.Length > 2)
                {
                    _Carte.Text = Convert.ToString(BrowseContext[1]);
                    _TypeCarte = Convert.ToString(BrowseContext[2]);
                }
                return;
            }
            // The subquery joins every card code of the member with spaces, so a member with cards
            // A and B shows "A B".
            Lire("SELECT a.no_adresses, a.adresse1, a.code_postal, a.ville, a.tel1, m.no_membre, m.nom, m.prenom, (SELECT string_agg(" + OngletClient.CodeCarte +
                ", ' ') FROM carte c WHERE c.no_membre = m.no_membre) FROM familleclient f LEFT JOIN adresses a ON a.no_adresses = f.no_adresses " +
                "LEFT JOIN membre m ON m.no_membre = (SELECT min(no_membre) FROM membre WHERE no_familleclient = f.no_familleclient) WHERE f.no_familleclient = '" + StringSQL.AddSlash(Reference) + "'", ligne =>
            {
                _No_Adresses = ligne[0];
                _Adresse.Text = ligne[1];
                _CodePostal.Text = ligne[2];
                _Ville.Text = ligne[3];
                _Tel.Text = ligne[4];
                _No_Membre = ligne[5];
                _Nom.Text = ligne[6];
                _Prenom.Text = ligne[7];
                _Carte.Text = ligne[8];
            });
            OngletClient.LierTous(this, false, Reference);
        }

        protected override Instructions Enregistrer()
        {
            Instructions instructions = base.Enregistrer();
            Field[] adresse = { new Field("adresse1", _Adresse.Text), new Field("code_postal", _CodePostal.Text), new Field("ville", _Ville.Text), new Field("tel1", _Tel.Text) };
            Field[] membre = { new Field("nom", _Nom.Text), new Field("prenom", _Prenom.Text) };
            if (Reference == "")
            {
                // L'adresse, puis le client qui prend sa clé, son membre, et la carte du membre
                Instructions creation = new Instructions();
                InstructionInsert nouveau = new InstructionInsert("membre", membre);
                // A card, its code and its codecarte link are created only when the context gave a
                // code.
                if (_Carte.Text != "")
                {
                    InstructionInsert carte = new InstructionInsert("carte", _TypeCarte == "" ? new Field[0] : new[] { new Field("no_typecarte", _TypeCarte) });
                    nouveau.Instructions.Add(carte);
                    // The code insert goes first in the list, ahead of the address insert that
                    // carries the client, the member and the card.
                    creation.Add(AllCartes.Code(carte, _Carte.Text));
                }
                instructions[0].Instructions.Add(nouveau);
                creation.Add(new InstructionInsert("adresses", adresse) { Instructions = { instructions[0] } });
                return creation;
            }
            // The LEFT JOIN found no address: insert one, with the client update nested inside
            // that insert.
            instructions.Add(_No_Adresses != "" ? new InstructionUpdate("adresses", adresse, _No_Adresses)
                : (Instruction)new InstructionInsert("adresses", adresse) { Instructions = { new InstructionUpdate("familleclient", new[] { new Field("no_adresses", "") }, Reference) } });
            // Likewise, a client with no member gets a new one, linked through no_familleclient.
            instructions.Add(_No_Membre != "" ? new InstructionUpdate("membre", membre, _No_Membre)
                : (Instruction)new InstructionInsert("membre", membre.Concat(new[] { new Field("no_familleclient", Reference) }).ToArray()));
            return instructions;
        }

        protected override void Enregistre(NoReturns Retour)
        {
            // New keys are read only for rows that were missing, so a later save of the same
            // window updates those rows instead of inserting them again.
            if (_No_Membre == "")
                _No_Membre = Retour.ReturnNoReturn("membre").Value;
            if (_No_Adresses == "")
                _No_Adresses = Retour.ReturnNoReturn("adresses").Value;
            base.Enregistre(Retour);
        }

        public override object GetActiveReference()
        {
            // The member, not the client, is the active reference; it stays empty until a member
            // row exists.
            return _No_Membre;
        }
    }
}
