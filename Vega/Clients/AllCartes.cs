using System.Windows.Forms;
using RepCommon;
using RepGestionBase.Replication;

namespace Clients
{
    /// <summary>
    /// Toutes les cartes : leur code, leur type et leur membre
    /// </summary>
    public class AllCartes : FenetreListe
    {
        public AllCartes() : base(new ListeTable("Liste des cartes", "carte c LEFT JOIN typecarte t ON t.no_typecarte = c.no_typecarte LEFT JOIN membre m ON m.no_membre = c.no_membre",
            "c.no_carte", typeof(FicheCarte), OngletClient.CodeCarte, "Code", "t.libelle", "Type", "m.nom", "Membre"))
        {
        }

        /// <summary>
        /// Le code d'une carte à créer : l'instruction du code, à envoyer avant celle de la carte, qui le lie (codecarte)
        /// </summary>
        internal static Instruction Code(Instruction Carte, string Code)
        {
            MagicNumber code = MagicNumber.CreateMagic();
            Carte.Instructions.Add(new InstructionInsert("codecarte", new MagicField("no_code", "", code)));
            return new InstructionInsert("code", new MagicField("no_code", "", code), new Field("code", Code));
        }
    }

    /// <summary>
    /// La fiche d'une carte : son code, son type et son membre
    /// </summary>
    public class FicheCarte : FicheTable
    {
        private readonly TextBox _Code;

        public FicheCarte() : base("Carte", "carte", null, "no_typecarte", "Type de carte (n°)", "", "no_membre", "Membre (n°)", "")
        {
            _Code = AjouteChamp("code", "Code");
        }

        protected override void Charger()
        {
            base.Charger();
            if (Reference != "")
                Lire("SELECT " + OngletClient.CodeCarte + " FROM carte c WHERE c.no_carte = '" + StringSQL.AddSlash(Reference) + "'", ligne => _Code.Text = ligne[0]);
        }

        protected override Instructions Enregistrer()
        {
            Instructions instructions = base.Enregistrer();
            if (Reference == "")
                instructions.Insert(0, AllCartes.Code(instructions[0], _Code.Text));
            else
                instructions.Add(new InstructionUpdateWithCondition("code", new[] { new Field("code", _Code.Text) }, "no_code IN (SELECT no_code FROM codecarte WHERE no_carte = '{0}')",
                    new[] { new Field("no_carte", Reference) }));
            return instructions;
        }
    }
}
