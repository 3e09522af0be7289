using System;
using System.Windows.Forms;
using RepCommon;

namespace Clients
{
    /// <summary>
    /// Un onglet des fiches clients : les lignes d'une table du client ou du membre courant
    /// </summary>
    public class OngletClient : ListeTable
    {
        /// <summary>
        /// Le code de la carte c
        /// </summary>
        public const string CodeCarte = "(SELECT string_agg(co.code, ' ') FROM codecarte cc JOIN code co ON co.no_code = cc.no_code WHERE cc.no_carte = c.no_carte)";

        protected const string Cartes = "carte c LEFT JOIN typecarte t ON t.no_typecarte = c.no_typecarte";

        private readonly string _ParClient;
        private readonly string _ParMembre;

        /// <summary>
        /// ParClient, ParMembre : la condition des lignes du client, du membre ({0} : sa référence)
        /// </summary>
        public OngletClient(string Titre, string Table, string Reference, Type Fiche, string ParClient, string ParMembre, params string[] Colonnes)
            : base(Titre, Table, Reference, Fiche, Colonnes)
        {
            _ParClient = ParClient;
            _ParMembre = ParMembre;
            Liste.SqlAddWhere = "false";
            if (Liste.BCreer != null)
                Liste.BCreer.Enabled = false;
        }

        /// <summary>
        /// La condition des lignes des membres du client : Colonne parmi ses membres
        /// </summary>
        protected static string Membres(string Colonne)
        {
            return Colonne + " IN (SELECT no_membre FROM membre WHERE no_familleclient = '{0}')";
        }

        public void Lier(bool Membre, string Reference)
        {
            string condition = Membre ? _ParMembre : _ParClient;
            if (condition == null)
                return;
            Liste.SqlAddWhere = string.Format(condition, StringSQL.AddSlash(Reference));
            Liste.BrowseContext = new object[] { Reference };
            // Une ligne ne se crée que pour un client (ou un membre) : « 0 », aucun
            if (Liste.BCreer != null)
                Liste.BCreer.Enabled = Reference != "0";
            Liste.Actualiser();
        }

        /// <summary>
        /// Lie les onglets de Conteneur au client (ou au membre) Reference
        /// </summary>
        public static void LierTous(Control Conteneur, bool Membre, string Reference)
        {
            foreach (Control control in Conteneur.Controls)
            {
                if (control is OngletClient onglet)
                    onglet.Lier(Membre, Reference);
                else
                    LierTous(control, Membre, Reference);
            }
        }
    }

    public class ListeMembres : OngletClient
    {
        public ListeMembres() : base("Membres", "membre", "no_membre", typeof(MembreModif), "no_familleclient = '{0}'", null, "nom", "Nom", "prenom", "Prénom", "mail", "Mail")
        {
        }
    }

    public class ListeComptesAchats : OngletClient
    {
        public ListeComptesAchats() : base("Comptes achats", "compteachat", "no_compteachat", null, Membres("no_membre"), "no_membre = '{0}'", "date", "Date", "libelle", "Libellé", "montant", "Montant")
        {
        }
    }

    public class ListeCartes : OngletClient
    {
        public ListeCartes() : base("Cartes", Cartes, "c.no_carte", null, Membres("c.no_membre"), "c.no_membre = '{0}'", CodeCarte, "Code", "t.libelle", "Type")
        {
        }
    }

    public class ListeMouvementCartes : OngletClient
    {
        public ListeMouvementCartes() : base("Mouvements des cartes", "mvtcarte v JOIN carte c ON c.no_carte = v.no_carte", "v.no_mvtcarte", null, Membres("c.no_membre"), null,
            "v.date", "Date", CodeCarte, "Carte", "v.libelle", "Libellé", "v.points", "Points")
        {
        }
    }

    /// <summary>
    /// Les cartes d'un type interne
    /// </summary>
    public class ListeCarteInterne : OngletClient
    {
        public ListeCarteInterne() : base("Cartes internes", Cartes, "c.no_carte", null, Membres("c.no_membre") + " AND t.interne", "c.no_membre = '{0}' AND t.interne", CodeCarte, "Code", "t.libelle", "Type")
        {
        }
    }

    public class ListeMemo : OngletClient
    {
        public ListeMemo() : base("Mémos", "memo", "no_memo", null, Membres("no_membre"), "no_membre = '{0}'", "date", "Date", "texte", "Mémo")
        {
        }
    }

    /// <summary>
    /// Les adresses des membres, et pour le client la sienne
    /// </summary>
    public class ListeAdresses : OngletClient
    {
        public ListeAdresses() : base("Adresses", "adresses", "no_adresses", null, "(" + Membres("no_membre") + " OR no_adresses = (SELECT no_adresses FROM familleclient WHERE no_familleclient = '{0}'))",
            "no_membre = '{0}'", "adresse1", "Adresse", "code_postal", "Code postal", "ville", "Ville", "tel1", "Téléphone")
        {
        }
    }

    public class ListeBons : OngletClient
    {
        public ListeBons() : base("Bons", "bon", "no_bon", null, Membres("no_membre"), "no_membre = '{0}'", "date", "Date", "montant", "Montant", "ferme", "Fermé")
        {
        }
    }

    public class ListeFactures : OngletClient
    {
        public ListeFactures() : base("Factures", "facture", "no_facture", null, Membres("no_membre"), "no_membre = '{0}'", "date", "Date", "total_ttc", "Total TTC")
        {
        }
    }
}
