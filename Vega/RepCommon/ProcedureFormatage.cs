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

        /// <summary>
        /// Mise en forme d'une ligne lue : ses colonnes donnent le texte affiché
        /// </summary>
        public delegate string PTransform(IParamsValues UserParams, object Contexte, object[] Valeurs);

        /// <summary>
        /// Le prix d'achat codé : chaque chiffre remplacé par la lettre de même rang du code (ParamsCodePrixAchat, ABCDEFGHIJ par défaut)
        /// </summary>
        public static string PrixAchatCode(IParamsValues UserParams, object Contexte, params object[] Valeurs)
        {
            string code = UserParams?.GetString("ParamsCodePrixAchat") ?? "";
            if (code.Length < 10)
                code = "ABCDEFGHIJ";
            string prix = Valeurs.Length == 0 ? "" : Convert.ToString(Valeurs[0]);
            System.Text.StringBuilder codé = new System.Text.StringBuilder();
            foreach (char c in prix)
                codé.Append(char.IsDigit(c) ? code[c - '0'] : c);
            return codé.ToString();
        }
    }
}
