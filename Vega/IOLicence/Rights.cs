/*
 * Holds a set of profile rights keyed by CSTRights values, read and written one at a time through
 * the indexer, with a check that several are all granted. The constructor fills a hash set, so
 * repeated values collapse to one.
 */
using System.Collections.Generic;
using System.Linq;

namespace IOLicence
{
    /// <summary>
    /// Les droits d'un profil d'utilisateur
    /// </summary>
    public enum CSTRights
    {
        PasAcces,
        Visualisation,
        Modifier,
        Supprimer,
        Designer,
        Achats_PlanDachats,
        PlanAchatCreer,
        PlanAchatModifier,
        DROIT_CHOIXPLAN,
        DROIT_CHOIXPLANPRISE,
        Droit_Planifier,
        Droit_Creer_Client,
        Droit_Modif_Client,
        Droit_ModifForme_ParametrClient,
        Droit_ModifForme_ParametrClientChequeAuto,
        Droit_Affichage_BonClient,
        Droit_Fermeture_BonClient,
        Droit_ImpHist_Compte_Client,
        Droit_AssocCarteClient,
        Droit_DissocCarteClient,
        Droit_DelieCarte,
        Droit_LiaisonCarte,
        Droit_Carte_Mouvements_ClientCarte
    }

    /// <summary>
    /// Un ensemble de droits
    /// </summary>
    public class Rights
    {
        private readonly HashSet<CSTRights> _Rights = new HashSet<CSTRights>();

        public Rights(params CSTRights[] rights)
        {
            _Rights.UnionWith(rights);
        }

        public bool this[CSTRights right]
        {
            get { return _Rights.Contains(right); }
            set
            {
                // Setting true adds the right and setting false removes it; either does nothing
                // when the right is already in that state.
                if (value)
                    _Rights.Add(right);
                else
                    _Rights.Remove(right);
            }
        }

        public bool ContainsAll(params CSTRights[] rights)
        {
            // An empty argument list returns true.
            return rights.All(_Rights.Contains);
        }

        public override string ToString()
        {
            // Gives the enum names joined by commas, such as "Visualisation,Modifier", in the
            // set's enumeration order.
            return string.Join(",", _Rights);
        }
    }
}
