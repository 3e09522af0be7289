/*
 * Registers the Clients module with the plug-in host: one class derives from PlugIns.Plugin and
 * fills in two overrides, a fixed name and an array of entries. Each entry ties a screen type to a
 * list of CSTRights values, and the entries come in four kinds: forms placed under a translated
 * Clients path, extra tabs added to the tab containers of three host forms, client-selection
 * entries, and one code-reading entry. No state is kept between calls. Each call to GetEntries
 * builds a fresh array and runs every translation again, so repeated calls give the same structure
 * and only the label text depends on the loaded language.
 */
using PlugIns;
using LoadResources;
using IOLicence;

namespace Clients
{
    /// <summary>
    /// Has no fields or constructor of its own, so the two protected overrides below are all this
    /// class adds to the Plugin base. Adding a screen to the module means adding an element to the
    /// array returned by GetEntries rather than changing this declaration.
    /// </summary>
    public class PlugInfos : PlugIns.Plugin
    {

        //---------------------------------------------------------------------
        protected override string GetName()
        {
            // The name is a literal and, unlike the labels built in GetEntries, is not passed
            // through LoadPack.Translate, so it stays the same whatever language is loaded.
            return "Clients";
        }

        //---------------------------------------------------------------------
        protected override PlugIns.PluginEntry[] GetEntries()
        {
            // Holds the first path segment shared by every VFormPluginEntry label below; it is
            // computed once per call so "&Clients" is translated only once instead of in each
            // entry.
            string prefix;
            // Example: if the translation of "&Clients" comes back unchanged, prefix is
            // "&Clients|" and the first label becomes "&Clients|" plus the translation of "&Fiche
            // clients". Strings such as "F&idélisation|&Type des cartes" carry their own "|", so
            // they add a further segment after the prefix, and that segment survives only if the
            // translated text keeps the pipe. The two PluginSelectClient labels near the end do
            // not use the prefix. Of all the entries, only the Fiche clients form passes a
            // non-empty third argument, "clients".
            prefix = LoadPack.Translate("&Clients") + "|";

            // Returns 34 entries in a fixed order: 2 forms, then 9 tabs for ListeClients in its
            // "conteneurTabForm" container, 8 for ClientsModif and 7 for MembreModif, both in
            // "vTabFormConteneur", then 5 more forms, 2 client-selection entries and 1
            // code-reading entry. Host forms are named by typeof(...).ToString(), the full type
            // name, so renaming a host class keeps these entries in step. The container names are
            // plain strings that must match control names in those forms. ClientsModif has no
            // ListeMouvementCartes tab, and MembreModif has neither that tab nor ListeMembres.
            return new PlugIns.PluginEntry[] {

                new VFormPluginEntry(
                    "",
                    prefix + LoadPack.Translate("&Fiche clients"),
                    "clients",
                    typeof(ListeClients),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client,
						CSTRights.Droit_Modif_Client}
                ),
                new VFormPluginEntry(
                    "",
                    prefix + LoadPack.Translate("&Balance clients"),
                    "",
                    typeof(BalanceClients),
                    new CSTRights[] {
						CSTRights.Droit_ImpHist_Compte_Client}
                ),
                // onglet member
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeMembres),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client,
						CSTRights.Droit_Modif_Client}
                ),

                // onglet compte achats
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeComptesAchats),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client,
						CSTRights.Droit_Creer_Client}
                ),

                // onglet cartes
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeCartes),
                    new CSTRights[] {
						CSTRights.Droit_LiaisonCarte,
						CSTRights.Droit_DelieCarte}
                ),

                // onglet mouvement cartes
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeMouvementCartes),
                    new CSTRights[] {
						CSTRights.Droit_Carte_Mouvements_ClientCarte}
                ),

                // onglet carte interne
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeCarteInterne),
                    new CSTRights[] {
						CSTRights.Droit_AssocCarteClient,
						CSTRights.Droit_DissocCarteClient}
                ),

                // onglet Memo
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeMemo),
                    new CSTRights[] {
						CSTRights.Droit_Planifier}
                ),

                 // onglet adresse
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeAdresses),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client,
						CSTRights.Droit_Modif_Client}
                ),
                // onglet bon
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeBons),
                    new CSTRights[] {
                        CSTRights.Droit_Affichage_BonClient,
                        CSTRights.Droit_Fermeture_BonClient}
                ),
                // onglet facture
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ListeClients).ToString(),
                    "conteneurTabForm",
                    "-",
                    typeof(ListeFactures),
                    new CSTRights[] {
                        CSTRights.Droit_Creer_Client}
                ),


                // MODIFICATION CLIENT
                // onglet member
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ClientsModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeMembres),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client,
						CSTRights.Droit_Modif_Client}
                ),
                // onglet compte achats
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ClientsModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeComptesAchats),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client}
                ),
                // onglet cartes
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ClientsModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeCartes),
                    new CSTRights[] {
						CSTRights.Droit_LiaisonCarte,
						CSTRights.Droit_DelieCarte}
                ),
                // onglet carte interne
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ClientsModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeCarteInterne),
                    new CSTRights[] {
						CSTRights.Droit_AssocCarteClient,
						CSTRights.Droit_DissocCarteClient}
                ),
                // onglet Memo
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ClientsModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeMemo),
                    new CSTRights[] {
						CSTRights.Droit_Planifier}
                ),
                 // onglet adresse
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ClientsModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeAdresses),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client,
						CSTRights.Droit_Modif_Client}
                ),
                // onglet bon
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ClientsModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeBons),
                    new CSTRights[] {
						CSTRights.Droit_Affichage_BonClient,
						CSTRights.Droit_Fermeture_BonClient}
                ),
                // onglet facture
                new PlugIns.PluginWindowsAddonTab(
                    typeof(ClientsModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeFactures),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client}
                ),


                // onglet compte achats
                new PlugIns.PluginWindowsAddonTab(
                    typeof(MembreModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeComptesAchats),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client}
                ),
                // onglet cartes
                new PlugIns.PluginWindowsAddonTab(
                    typeof(MembreModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeCartes),
                    new CSTRights[] {
						CSTRights.Droit_LiaisonCarte,
						CSTRights.Droit_DelieCarte}
                ),
                // onglet carte interne
                new PlugIns.PluginWindowsAddonTab(
                    typeof(MembreModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeCarteInterne),
                    new CSTRights[] {
						CSTRights.Droit_AssocCarteClient,
						CSTRights.Droit_DissocCarteClient}
                ),
                // onglet Memo
                new PlugIns.PluginWindowsAddonTab(
                    typeof(MembreModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeMemo),
                    new CSTRights[] {
						CSTRights.Droit_Planifier}
                ),
                 // onglet adresse
                new PlugIns.PluginWindowsAddonTab(
                    typeof(MembreModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeAdresses),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client,
						CSTRights.Droit_Modif_Client}
                ),
                // onglet bon
                new PlugIns.PluginWindowsAddonTab(
                    typeof(MembreModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeBons),
                    new CSTRights[] {
						CSTRights.Droit_Affichage_BonClient,
						CSTRights.Droit_Fermeture_BonClient}
                ),
                // onglet facture
                new PlugIns.PluginWindowsAddonTab(
                    typeof(MembreModif).ToString(),
                    "vTabFormConteneur",
                    "-",
                    typeof(ListeFactures),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client}
                ),


                // Type de carte client
                new VFormPluginEntry(
                    "",
                    prefix + LoadPack.Translate("F&idélisation|&Type des cartes"),
                    "",
                    typeof(Clients.Carte.ParamTypeCarte),
                    new CSTRights[] {
						CSTRights.Droit_ModifForme_ParametrClient}
                ),

                // Chéque Auto
                new VFormPluginEntry(
                    "",
                    prefix + LoadPack.Translate("F&idélisation|&Bons de remise en automatique en fin de ticket"),
                    "",
                    typeof(Clients.Carte.ChAuto),
                    new CSTRights[] {
						CSTRights.Droit_ModifForme_ParametrClientChequeAuto}
                ),
                // liste des cartes
                new VFormPluginEntry(
                    "",
                    prefix + LoadPack.Translate("F&idélisation|&Liste des cartes"),
                    "",
                    typeof(Clients.AllCartes),
                    new CSTRights[] {
						CSTRights.Droit_LiaisonCarte,
						CSTRights.Droit_DelieCarte}
                ),
                // publipostage
                new VFormPluginEntry(
                    "",
                    prefix + LoadPack.Translate("F&idélisation|&Publipostage"),
                    "",
                    typeof(Mailing.Publipostage),
                    new CSTRights[] {
						CSTRights.Droit_Creer_Client,
						CSTRights.Droit_Modif_Client}
                ),
                // ventes signées (NF525)
                new VFormPluginEntry(
                    "",
                    prefix + LoadPack.Translate("&Ventes NF525"),
                    "",
                    typeof(Ventes.ListeVentesNF525),
                    new CSTRights[] {
						CSTRights.Droit_ImpHist_Compte_Client}
                ),

            new PlugIns.PluginSelectClient
                (
                LoadPack.Translate("Fiche clients"),
                typeof(ListeClients),
                new CSTRights[] {
                    CSTRights.Droit_Creer_Client,
					CSTRights.Droit_Modif_Client}
                ),
            new PlugIns.PluginSelectClient
                (
                LoadPack.Translate("Modification massive des clients"),
                typeof(Clients.Masse.ModificationMassif),
                new CSTRights[] {
                    CSTRights.Droit_Creer_Client,
                    CSTRights.Droit_Modif_Client}
                ),
            new PluginLectureCode(typeof(Client.PluginCodeClient))
            };

        }

    }
}
