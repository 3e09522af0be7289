using System.Collections.Generic;
using IOLicence;
using LoadResources;
using NetworkLayer.Utilitaires;
using norteRo.Metier.Mouvement;
using PlugIns;
using ralrifen_Systeme;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace norteRo.Utilitaire
{
    public class CronArgsMetaCentral : SerializableXml<CronArgsMetaCentral>
    {
        /// <summary>La base de l'autre licence</summary>
        public string DbUrl = "";
        /// <summary>L'autre licence : ses fournisseurs et marques portent son étiquette</summary>
        public string LicenceID = "";
        /// <summary>Les codes des magasins dont les documents sont copiés</summary>
        public List<string> Magasins = new List<string>();
    }

    /// <summary>
    /// Les tâches planifiées des opérations du réplicateur central (aucun spécifique de licence)
    /// </summary>
    public class PlugInfos : Plugin
    {
        protected override string GetName()
        {
            return "norteRo-Client";
        }

        protected override PluginEntry[] GetEntries()
        {
            CSTRights[] droits = new CSTRights[] { CSTRights.Modifier | CSTRights.Supprimer | CSTRights.Visualisation | CSTRights.PasAcces };
            return new PluginEntry[] { new PluginCronTache(LoadPack.Translate("Montée des fichiers de douchette"), typeof(TacheMAJBar), null, LoadPack.Translate("Utilitaires"), droits),
                                       new PluginCronTache(LoadPack.Translate("Recalcul du prix moyen pondéré"), typeof(TachePATemporel), null, LoadPack.Translate("Utilitaires"), droits),
                                       new PluginCronTache(LoadPack.Translate("Copie MetaCentral des mouvements"), typeof(TacheMetaCentral), "norteRo.Utilitaire.CronArgsMetaCentral, Vega",
                                                           LoadPack.Translate("Utilitaires"), droits) };
        }
    }

    /// <summary>
    /// Monte les fichiers de douchette en attente (maj = -1) : réceptions (sur commandes quand elles sont liées à des
    /// commandes), retours et sorties, changements de prix
    /// </summary>
    public class TacheMAJBar : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            List<KeyValuePair<string, long>> fichiers = new List<KeyValuePair<string, long>>();
            ctx.SQLReader("SELECT CASE WHEN EXISTS (SELECT 1 FROM lienrecbar AS l WHERE l.no_entrecbar = e.no_entrecbar) THEN 'reccde' ELSE 'rec' END, no_entrecbar FROM entrecbar AS e WHERE maj = -1 AND quarantaine = 0 " +
                "UNION ALL SELECT 'mvt', no_entmvtbar FROM entmvtbar WHERE maj = -1 AND quarantaine = 0 UNION ALL SELECT 'prix', no_entprixbar FROM entprixbar WHERE maj = -1 AND quarantaine = 0",
                data => fichiers.Add(new KeyValuePair<string, long>(data.DataReader.GetString(0), data.DataReader.GetInt64(1))));
            foreach (KeyValuePair<string, long> fichier in fichiers)
                MetierEntrer.MAJBar(fichier.Key, ctx, fichier.Value, false, null);
        }
    }

    /// <summary>
    /// Recalcule le prix moyen pondéré des articles
    /// </summary>
    public class TachePATemporel : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            new MetierPATemporel().ReCalCul(ctx);
        }
    }

    /// <summary>
    /// Copie dans la base de l'autre licence, un à un, les documents validés de ses fournisseurs et marques (MetaCentral) ;
    /// ceux qu'elle a déjà sont passés
    /// </summary>
    public class TacheMetaCentral : CronTacheWithArgs<CronArgsMetaCentral>
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            MetaCentral.MetaComportement magasins = new MetaCentral.MetaComportement { Magasins = _Configuration.Magasins };
            SqlConnectionsPool pool = new SqlConnectionsPool { DbURL = new VNWURL(_Configuration.DbUrl), MaxConcurrentConnect = 0 };
            try
            {
                using (ContexteReplicateur destination = new ContexteReplicateur(ctx.ProgressTraitment, pool, ctx.IOLicence, ctx.NUR))
                    for (MetierEntrer.Mouvement mvt = MetierEntrer.Mouvement.GetMouvement(ctx, magasins, null, _Configuration.LicenceID); mvt != null;
                         mvt = MetierEntrer.Mouvement.GetMouvement(ctx, magasins, mvt.TagMeta, _Configuration.LicenceID))
                        MetierEntrer.Mouvement.ImportationMouvement(destination, mvt);
            }
            finally
            {
                pool.CloseConnections(ctx.ProgressTraitment);
            }
        }
    }
}
