/*
 * Reads report definitions from the definitions table in two ways: as a list of descriptors
 * filtered by category flags, profile and selectors, or as a single definition loaded by its
 * internal number together with its XML content. Both queries use the column list in Colonnes and
 * the row mapper Lit. The column order in Colonnes must therefore match the ordinals that Lit and
 * LoadFromDefinitions read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Une définition de rapport (table definitions) : sa catégorie, son chemin, son profil (aucun : publique) et son contenu
    /// </summary>
    public partial class MetierDefinitions
    {
        /// <summary>
        /// Values are single bits so categories can be combined; for example MReport |
        /// ManagedReport gives 6, and All gives 7.
        /// </summary>
        [Flags]
        public enum Category
        {
            MReportDefinition = 1,
            MReport = 2,
            ManagedReport = 4,
            All = MReportDefinition | MReport | ManagedReport
        }

        /// <summary>
        /// Ce que la liste montre d'une définition
        /// </summary>
        public class FileDescriptor
        {
            public Category Category;
            public string NoInterne = "";
            public string Libelle = "";
            public string Path = "";
            public string Profil = "";
            public string UID = "";
        }

        public FileDescriptor Descripteur = new FileDescriptor();
        public string XmlDef = "";

        /// <summary>
        /// Ordinals 0 to 5 feed Lit and ordinal 6 (xml_def) is read only by LoadFromDefinitions.
        /// COALESCE turns a missing profile into "", so Profil is empty for a public definition and
        /// GetString never reads a null there.
        /// </summary>
        private const string Colonnes = "no_definitions, categorie, libelle, chemin, COALESCE(no_profil::varchar, ''), uid, xml_def FROM definitions";

        private static FileDescriptor Lit(System.Data.IDataReader r)
        {
            return new FileDescriptor { NoInterne = r.GetString(0), Category = (Category)r.GetInt32(1), Libelle = r.GetString(2), Path = r.GetString(3), Profil = r.GetString(4), UID = r.GetString(5) };
        }

        /// <summary>
        /// Les définitions des catégories, publiques ou du profil ; Selectors (s'il y en a) retient celles de ces sélecteurs
        /// </summary>
        public static IEnumerable<FileDescriptor> ListFiles(ContexteMetier ctx, string NoProfil, Category Categories, bool AvecContenu, object Filtre, string[] Selectors, object Options)
        {
            // The bitwise test keeps rows whose categorie shares at least one bit with Categories;
            // with Categories = 6, a row of category 2 or 4 matches and a row of category 1 does
            // not, and 0 matches nothing. Public rows (no profile) and rows of NoProfil are both
            // kept.
            string sql = string.Format("SELECT {0} WHERE quarantaine = 0 AND (categorie & {1}) <> 0 AND (no_profil IS NULL OR no_profil::varchar = '{2}')", Colonnes, (int)Categories, StringSQL.AddSlash(NoProfil));
            // A null or empty Selectors array adds no selector condition.
            if (Selectors != null && Selectors.Length > 0)
                sql += " AND selecteur IN (" + StringSQL.GenerationIN(Selectors.ToList()) + ")";
            List<FileDescriptor> liste = new List<FileDescriptor>();
            ctx.SQLReader(sql + " ORDER BY chemin, libelle", r => liste.Add(Lit(r.DataReader)));
            return liste;
        }

        public static MetierDefinitions LoadFromDefinitions(ContexteMetier ctx, string NoInterne)
        {
            MetierDefinitions definition = null;
            // The callback builds a definition for each row read, so definition stays null only
            // when no row matches.
            ctx.SQLReader(string.Format("SELECT {0} WHERE no_definitions = '{1}'", Colonnes, StringSQL.AddSlash(NoInterne)), r => definition = new MetierDefinitions { Descripteur = Lit(r.DataReader), XmlDef = r.DataReader.GetString(6) });
            if (definition == null)
                throw new logger.UEG_Exception(16777219, LoadResources.LoadPack.StringFormat("La définition {0} n'existe pas", NoInterne));
            return definition;
        }
    }
}
