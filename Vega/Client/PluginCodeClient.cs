/*
 * Handles a scanned code by finding the member of the card whose code matches. It opens that
 * member's client record, and when the record window closes it adds the member number to the
 * caller's request and raises its completion handler. The first element of the context must be the
 * QueVeuxTuTA request. _QueVeuxTu and _No_Membre carry state from RunPlug to the close handler.
 */
using System;
using AvForm;
using Clients;
using DesignProgress;
using LectureCodeBarres;
using LienSGBDM;
using PlugIns;
using PlugIns.Addons.PluginComportement;
using RepCommon;
using TemplateObjet;

namespace Client
{
    /// <summary>
    /// Le code lu est celui d'une carte : ouvre la fiche du client de son membre ; à sa fermeture, rend ce membre
    /// </summary>
    public class PluginCodeClient : IPluggable
    {
        public event EventHandler EvPlugIn;
        private QueVeuxTuTA _QueVeuxTu;
        private long _No_Membre;

        public void RunPlug(PluginEntry Options, object Param)
        {
            PluginComportementEnvironment EnV = (PluginComportementEnvironment)Param;
            _QueVeuxTu = (QueVeuxTuTA)((object[])EnV.Context)[0];
            // Leading zeros are stripped on both sides of the comparison, so "000123" matches a
            // stored "0123". Only non-quarantined cards count, and LIMIT 1 keeps the first match.
            string code = _QueVeuxTu.ChampRecherche.Trim().TrimStart('0');
            string no_familleclient = "";
            if (code != "")
                new ContexteFrontEnd(new ProgressTraitment()).SQLReader("SELECT m.no_membre, m.no_familleclient FROM code co JOIN codecarte cc ON cc.no_code = co.no_code " +
                    "JOIN carte c ON c.no_carte = cc.no_carte JOIN membre m ON m.no_membre = c.no_membre WHERE ltrim(co.code, '0') = '" + StringSQL.AddSlash(code) + "' AND c.quarantaine = 0 LIMIT 1", r =>
                {
                    _No_Membre = r.DataReader.GetInt64(0);
                    no_familleclient = r.DataReader.GetString(1);
                });
            // When no card matches, no window opens and NoReturns is left unchanged; EvPlugIn is
            // raised in both cases.
            if (no_familleclient != "")
            {
                ClientsModif fiche = new ClientsModif();
                VForm fenetre = fiche.CreateRecordWindow(_QueVeuxTu._Control.FindForm());
                fenetre.ApresParentReactive += Fenetre_ApresParentReactive;
                fiche.LoadData(no_familleclient, false, "");
                EnV.NoReturns = "Attendre";
            }
            EvPlugIn?.Invoke(this, EventArgs.Empty);
        }

        private void Fenetre_ApresParentReactive(object sender, EventArgs e)
        {
            // _No_Membre still holds the member read in RunPlug, since the plug-in instance
            // outlives the call.
            _QueVeuxTu.Informations.Add(new QueVeuxTu.RetourClient { TypeInformation = QueVeuxTu.TypeInformation.Client, No_Membre = _No_Membre });
            bool traite = false;
            _QueVeuxTu.TraitmentCompleteEventHandler?.Invoke(new Traitment(), null, ref traite);
        }
    }
}
