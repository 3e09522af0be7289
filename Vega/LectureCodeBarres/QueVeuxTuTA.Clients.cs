using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using PlugIns;
using PlugIns.Addons.PluginComportement;

namespace LectureCodeBarres
{
    /// <summary>
    /// Un code lu ou saisi (ChampRecherche) à résoudre par les traitements des modules (PluginLectureCode)
    /// </summary>
    public partial class QueVeuxTuTA
    {
        public string ChampRecherche { get; set; } = "";
        public QueVeuxTu.TAction Action { get; set; }

        /// <summary>
        /// Le contrôle où le code a été lu (sa fenêtre possède celles qu'ouvrent les traitements)
        /// </summary>
        public Control _Control;

        public List<QueVeuxTu.RetourClient> Informations { get; } = new List<QueVeuxTu.RetourClient>();

        /// <summary>
        /// Appelé quand le code est résolu
        /// </summary>
        public Traitment.TraitmentCompleteEventHandler TraitmentCompleteEventHandler;

        /// <summary>
        /// Confie le code aux traitements des modules accordés, par priorité, jusqu'au premier qui le prend : il rend des
        /// informations, ou répond "Attendre" et appellera lui-même TraitmentCompleteEventHandler ; false si aucun ne le prend
        /// </summary>
        public bool Lancer()
        {
            foreach (PluginLectureCode entry in PluginManager.DefaultManager.Entries<PluginLectureCode>(SGBDM.Replicateur.CurrentLicence).Where(e => e.IsAllowed(SGBDM.Replicateur.CurrentRights)))
            {
                PluginComportementEnvironment env = new PluginComportementEnvironment { Context = new object[] { this } };
                ((IPluggable)Activator.CreateInstance(entry.HandlerType)).RunPlug(entry, env);
                if (env.NoReturns == "Attendre")
                    return true;
                if (Informations.Count > 0)
                {
                    bool traite = false;
                    TraitmentCompleteEventHandler?.Invoke(new Traitment(), null, ref traite);
                    return true;
                }
            }
            return false;
        }
    }
}
