using System;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    /// <summary>
    /// Mises en forme des valeurs pour l'affichage
    /// </summary>
    public static class ProcedureFormatage
    {
        /// <summary>
        /// Un numéro de document tel qu'on le montre
        /// </summary>
        public static string PCode(IParamsValues UserParams, object Contexte, params object[] Valeurs)
        {
            return Valeurs.Length == 0 ? "" : Convert.ToString(Valeurs[0]).Trim();
        }

        /// <summary>
        /// Le numéro d'un ticket (NF525) tel qu'on le montre
        /// </summary>
        public static string PFormatNF525DocumentTicket(IParamsValues UserParams, object Contexte, long No_LigVte)
        {
            return No_LigVte.ToString();
        }
    }
}
