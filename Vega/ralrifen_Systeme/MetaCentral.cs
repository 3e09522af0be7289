using System.Collections.Generic;
using RepCommon;
using RepGestionBase;

namespace ralrifen_Systeme
{
    /// <summary>
    /// Nature d'un document échangé entre licences
    /// </summary>
    public enum TypeConvertion
    {
        CdeSaison,
        CdeReassort,
        CdePartiel,
        Reception,
        CdeReception,
        ChangePrix,
        Retournisseur,
        AI,
        Ajustement,
        AjustementTransfert
    }

    /// <summary>
    /// Les étiquettes (tagmeta) qui identifient une ligne d'une licence dans les bases des autres :
    /// "&lt;licence&gt;:&lt;numéro&gt;" pour une fiche, "&lt;licence&gt;:K&lt;keytlr&gt;" pour un document
    /// </summary>
    public static class MetaCentral
    {
        /// <summary>
        /// Ce que la licence échange : les codes de ses magasins
        /// </summary>
        public class MetaComportement
        {
            public List<string> Magasins { get; set; } = new List<string>();
        }

        public static bool TagExiste(string Tag)
        {
            return !string.IsNullOrWhiteSpace(Tag);
        }

        public static string GetTag(long No, string LicenceID)
        {
            return LicenceID + ":" + No;
        }

        public static string GetTagKeyTlr(long Keytlr, string LicenceID)
        {
            return LicenceID + ":K" + Keytlr;
        }

        /// <summary>
        /// Le début (pour LIKE) des étiquettes de la licence
        /// </summary>
        public static string GetTagLike(string LicenceID)
        {
            return StringSQL.AddSlash(LicenceID).Replace("%", "\\%").Replace("_", "\\_") + ":";
        }

        /// <summary>
        /// Le keytlr d'une étiquette de document de la licence, 0 pour une autre étiquette
        /// </summary>
        public static long GetKeytlr(string Tag, string LicenceID)
        {
            string debut = LicenceID + ":K";
            return Tag != null && Tag.StartsWith(debut) && long.TryParse(Tag.Substring(debut.Length), out long keytlr) ? keytlr : 0;
        }

        /// <summary>
        /// Le numéro de la ligne de la table qui porte l'étiquette ; null (et l'avertissement donné) sans ligne
        /// </summary>
        public static long? GetNoInterneKeytlr(ContexteMetier ContexteMetier, string Tag, string Table, string Avertissement = null)
        {
            long? no = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_{0} FROM {0} WHERE tagmeta = '{1}' ORDER BY no_{0} LIMIT 1", Table, StringSQL.AddSlash(Tag)));
            if (no == null && Avertissement != null)
                ContexteMetier.Logs.Warning(Avertissement, Tag);
            return no;
        }

        public static long? GetNoInterne(ContexteMetier ContexteMetier, string Tag, string Table, string Avertissement)
        {
            return GetNoInterneKeytlr(ContexteMetier, Tag, Table, Avertissement);
        }
    }
}
