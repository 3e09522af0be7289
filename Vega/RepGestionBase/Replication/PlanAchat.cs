using System;
using System.Collections.Generic;
using System.Linq;
using ExtractionWindow;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Écrit la saisie d'une ligne de plan d'achats (detplan) : mise à jour de la ligne de mêmes axes, création sinon
    /// </summary>
    public class IUDetPlan : InstructionIU
    {
        public IUDetPlan()
        {
        }

        public IUDetPlan(Field[] Fields) : base("detplan", Fields)
        {
        }
    }

    /// <summary>
    /// Remplit les lignes (detplan) d'un plan d'achats (no_entplan) : une par combinaison de ses axes de détail, avec les chiffres
    /// de référence des articles de sa collection de référence (filtrés par le filtre du plan) sur la période de cette collection,
    /// du début de la collection au début de la suivante : stock au début et à la fin (entrées et transferts moins ventes),
    /// commandes de la collection, ventes, ventes remisées ou soldées, C.A., remises et soldes. Les quantités s'évaluent au PA de l'article.
    /// </summary>
    public class InstPlantAchat : Instruction
    {
        public InstPlantAchat()
        {
        }

        /// <summary>
        /// No_EntPlan "" : le plan que crée l'instruction mère
        /// </summary>
        public InstPlantAchat(string No_EntPlan) : base("detplan", No_EntPlan == "" ? new Field[0] : new[] { new Field("no_entplan", No_EntPlan) })
        {
        }

        /// <summary>
        /// Les mouvements de stock qui sont des réceptions validées
        /// </summary>
        public static string SqlTypeMvt(string Alias)
        {
            return string.Format("{0}.flag_type IN ({1}, {2}) AND {0}.maj = 2", Alias, (int)TypeMvt.EnCde, (int)TypeMvt.EnRecCde);
        }

        /// <summary>
        /// Les entrées d'un article (réceptions et transferts) dont la date remplit Condition ({0} : la colonne de date)
        /// </summary>
        private static string Entrees(string Condition)
        {
            return "COALESCE((SELECT SUM(dm.qt_liv) FROM detmvt AS dm JOIN ligmvt AS lm ON (lm.no_ligmvt = dm.no_ligmvt) JOIN entmvt AS em ON (em.no_entmvt = lm.no_entmvt) " +
                $"WHERE dm.no_article = a.no_article AND {SqlTypeMvt("em")} AND {string.Format(Condition, "em.date_ent")}), 0) + " +
                "COALESCE((SELECT SUM(md.qt_mvt * md.t_sens) FROM mvtdet AS md JOIN mvtlig AS ml ON (ml.no_mvtlig = md.no_mvtlig) JOIN mvtmagasin AS mm ON (mm.no_mvtmagasin = ml.no_mvtmagasin) " +
                $"WHERE md.no_article = a.no_article AND {string.Format(Condition, "mm.datevaleur")}), 0)";
        }

        /// <summary>
        /// La colonne d'article, de critère ou de modèle d'un axe
        /// </summary>
        private static string Colonne(ElementDeSaisie Axe)
        {
            switch (Axe)
            {
                case ElementDeSaisie.Rayon: return "f.no_rayon";
                case ElementDeSaisie.Famille: return "sf.no_famille";
                case ElementDeSaisie.Magasin:
                case ElementDeSaisie.Taille: return "a." + TagNInterne.Return(Axe);
                case ElementDeSaisie.Niveau1:
                case ElementDeSaisie.Niveau2:
                case ElementDeSaisie.Niveau3:
                case ElementDeSaisie.Niveau4: return "c." + TagNInterne.Return(Axe);
                default: return "m." + TagNInterne.Return(Axe);
            }
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            GetUpdateMagicField(Operation);
            string plan = StringSQL.AddSlash(_Fields.ValeurChamp("no_entplan"));
            ElementDeSaisie detail = (ElementDeSaisie)Convert.ToInt32(Operation.Scalar($"SELECT niveaudetail FROM entplan WHERE no_entplan = '{plan}'"));
            List<ElementDeSaisie> axes = Enum.GetValues(typeof(ElementDeSaisie)).Cast<ElementDeSaisie>().Distinct()
                .Where(a => a != ElementDeSaisie.Rien && a != ElementDeSaisie.Reserve && (detail & a) == a).ToList();
            string cles = string.Concat(axes.Select(a => ", " + TagNInterne.Return(a)));
            string colonnes = string.Concat(axes.Select(a => ", " + Colonne(a)));
            FrontEndFilterComponent filtre = new FrontEndFilterComponent();
            filtre.FilterQuery("FROM modele AS m, critmod AS c, article AS a");
            filtre.XMLFilter = Convert.ToString(Operation.Scalar($"SELECT filtrexml FROM entplan WHERE no_entplan = '{plan}'"));
            string condition = filtre.SQLFilter;
            Operation.Execute($"DELETE FROM detplan WHERE no_entplan = '{plan}'");
            Operation.Execute($"INSERT INTO detplan (no_entplan{cles}, qtestodeb, pastodeb, qtestofin, pastofin, qtecde, pacde, qtevte, pavte, qtevts, pavts, ca, remise, solde) " +
                $"SELECT e.no_entplan{colonnes}, SUM(x.deb), SUM(x.deb * a.pa), SUM(x.deb + x.ent - v.qte), SUM((x.deb + x.ent - v.qte) * a.pa), SUM(o.qte), SUM(o.pa), " +
                "SUM(v.qte), SUM(v.qte * a.pa), SUM(v.qts), SUM(v.qts * a.pa), SUM(v.ca), SUM(v.remise), SUM(v.solde) " +
                "FROM entplan AS e JOIN collection AS cr ON (cr.no_collection = e.no_collectionref) JOIN critmod AS c ON (c.no_collection = cr.no_collection) " +
                "JOIN modele AS m ON (m.no_modele = c.no_modele) JOIN article AS a ON (a.no_critmod = c.no_critmod) " +
                "LEFT JOIN sous_famille AS sf ON (sf.no_sous_famille = m.no_sous_famille) LEFT JOIN famille AS f ON (f.no_famille = sf.no_famille) " +
                "CROSS JOIN LATERAL (SELECT cr.date_debut AS d0, COALESCE((SELECT MIN(c1.date_debut) FROM collection AS c1 WHERE c1.date_debut > cr.date_debut), 'infinity') AS d1) AS p " +
                "CROSS JOIN LATERAL (SELECT COALESCE(SUM(dv.qt_vte), 0) AS qte, COALESCE(SUM(CASE WHEN dv.remise <> 0 OR dv.solde <> 0 THEN dv.qt_vte ELSE 0 END), 0) AS qts, " +
                "COALESCE(SUM(dv.pvht), 0) AS ca, COALESCE(SUM(dv.remise), 0) AS remise, COALESCE(SUM(dv.solde), 0) AS solde " +
                "FROM detvte AS dv WHERE dv.no_article = a.no_article AND dv.date_vte >= p.d0 AND dv.date_vte < p.d1) AS v " +
                "CROSS JOIN LATERAL (SELECT COALESCE(SUM(dc.qt_cde - dc.qt_ann), 0) AS qte, COALESCE(SUM((dc.qt_cde - dc.qt_ann) * dc.pa), 0) AS pa " +
                "FROM detcde AS dc JOIN ligcde AS lc ON (lc.no_ligcde = dc.no_ligcde) JOIN entcde AS ec ON (ec.no_entcde = lc.no_entcde) " +
                "WHERE dc.no_article = a.no_article AND ec.no_collection = cr.no_collection) AS o " +
                $"CROSS JOIN LATERAL (SELECT {Entrees("{0} < p.d0")} - COALESCE((SELECT SUM(dv.qt_vte) FROM detvte AS dv WHERE dv.no_article = a.no_article AND dv.date_vte < p.d0), 0) AS deb, " +
                $"{Entrees("{0} >= p.d0 AND {0} < p.d1")} AS ent) AS x " +
                $"WHERE e.no_entplan = '{plan}' AND c.quarantaine = 0{(condition == "" ? "" : " AND " + condition)} GROUP BY e.no_entplan{colonnes}");
        }
    }
}
