using System;

namespace PlugIns
{
    /// <summary>
    /// Un traitement qu'offre un module (par exemple celui d'un code lu : PluginLectureCode)
    /// </summary>
    public partial interface IPluggable
    {
        event EventHandler EvPlugIn;

        /// <summary>
        /// Options : l'entrée du module ; Param : l'environnement du traitement (PluginComportementEnvironment)
        /// </summary>
        void RunPlug(PluginEntry Options, object Param);
    }
}
