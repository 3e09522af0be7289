using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Filters.Extractor.Filters;
using RepCommon;
using TemplateObjet;

namespace ExtractionWindow
{
    /// <summary>
    /// Un filtre : pour chaque critère (une colonne no_*), les valeurs retenues. Il s'écrit en XML (XMLFilter) et se traduit
    /// en une condition SQL (SQLFilter, "" sans filtre) sur les alias de la clause FROM donnée par FilterQuery.
    /// </summary>
    public partial class FrontEndFilterComponent : Component
    {
        /// <summary>
        /// La forme XML d'un filtre
        /// </summary>
        public class Filtre : SerializableXml<Filtre>
        {
            public List<Critere> Criteres = new List<Critere>();
        }

        public class Critere
        {
            [XmlAttribute]
            public string Id = "";
            public List<string> Valeurs = new List<string>();
        }

        private readonly Dictionary<string, string> _Alias = new Dictionary<string, string>();

        public FrontEndFilterComponent()
        {
        }

        public FrontEndFilterComponent(IContainer Container)
        {
            Container.Add(this);
        }

        public QuarantineState IncludeQuarantineDatas { get; set; }
        public string Name_OwnedFilter { get; set; } = "";
        public string No_OwnedFilter { get; set; } = "";
        public string XMLFilter { get; set; } = "";

        /// <summary>
        /// Les critères qui ne se proposent ni ne s'appliquent
        /// </summary>
        public List<string> ExcludeId { get; } = new List<string>();

        /// <summary>
        /// La clause FROM où s'applique la condition : ses tables et leurs alias
        /// </summary>
        public void FilterQuery(string From)
        {
            _Alias.Clear();
            foreach (Match m in Regex.Matches(From, @"(\w+)\s+AS\s+(\w+)", RegexOptions.IgnoreCase))
                _Alias[m.Groups[1].Value.ToLower()] = m.Groups[2].Value;
        }

        private string Alias(string Table)
        {
            return _Alias.TryGetValue(Table, out string alias) ? alias : Table;
        }

        public string SQLFilter
        {
            get
            {
                Filtre filtre = Filtre.LoadFromXML(XMLFilter);
                if (filtre == null)
                    return "";
                return string.Join(" AND ", filtre.Criteres.Where(c => c.Valeurs.Count > 0 && !ExcludeId.Contains(c.Id)).Select(c => Condition(c.Id, "IN(" + StringSQL.GenerationIN(c.Valeurs) + ")")));
            }
        }

        /// <summary>
        /// La condition d'un critère : sur detplan directement, sinon sur l'article, son critère ou son modèle
        /// </summary>
        private string Condition(string Colonne, string Liste)
        {
            if (_Alias.ContainsKey("detplan"))
                return string.Format("{0}.{1} {2}", Alias("detplan"), Colonne, Liste);
            switch (Colonne)
            {
                case "no_magasin":
                case "no_libtaille":
                    return string.Format("{0}.{1} {2}", Alias("article"), Colonne, Liste);
                case "no_famille":
                    return string.Format("{0}.no_sous_famille IN (SELECT no_sous_famille FROM sous_famille WHERE no_famille {1})", Alias("modele"), Liste);
                case "no_rayon":
                    return string.Format("{0}.no_sous_famille IN (SELECT sf.no_sous_famille FROM sous_famille AS sf JOIN famille AS f ON (f.no_famille = sf.no_famille) WHERE f.no_rayon {1})", Alias("modele"), Liste);
                default:
                    return string.Format("{0}.{1} {2}", Alias(Colonne.StartsWith("no_niveau") ? "critmod" : "modele"), Colonne, Liste);
            }
        }
    }
}
