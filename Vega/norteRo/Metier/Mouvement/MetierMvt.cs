using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Mouvements de magasin (mvtent, mvtmagasin, mvtlig, mvtdet)
    /// </summary>
    public class MetierMvt
    {
        /// <summary>
        /// Sous-type d'un mouvement de magasin (mvtmagasin.soustype)
        /// </summary>
        public enum TypeUniversalMvt
        {
            Aucun = 0,
            VenteNSecondMagasin = 1
        }

        /// <summary>
        /// Supprime l'entête de mouvements et tout ce qui en dépend
        /// </summary>
        public static void MasseDelete(ContexteMetier ContexteMetier, long No_MvtEnt)
        {
            string magasins = "SELECT no_mvtmagasin FROM mvtmagasin WHERE no_mvtent = " + No_MvtEnt;
            SQLFunctions.Execute(ContexteMetier,
                "DELETE FROM mvtdet WHERE no_mvtlig IN (SELECT no_mvtlig FROM mvtlig WHERE no_mvtmagasin IN (" + magasins + "))",
                "DELETE FROM mvtlig WHERE no_mvtmagasin IN (" + magasins + ")",
                "DELETE FROM mvtmagasin WHERE no_mvtent = " + No_MvtEnt,
                "DELETE FROM mvtent WHERE no_mvtent = " + No_MvtEnt);
        }

        /// <summary>
        /// Type réel d'un mouvement de magasin (mvtmagasin.typeent)
        /// </summary>
        public enum TypeRealMvt
        {
            Transfert = 128
        }

        /// <summary>
        /// Une quantité lue pour un code barre
        /// </summary>
        public class CodeQte
        {
            public string Code;
            public int Qte;

            public CodeQte(string Code, int Qte)
            {
                this.Code = Code;
                this.Qte = Qte;
            }
        }

        public long No_MvtEnt { get; private set; }

        private readonly Dictionary<long, int> _MvtMagasins = new Dictionary<long, int>();

        /// <summary>
        /// Les mouvements qui portent le tag, s'ils sont tous d'une même entête ; sinon null
        /// </summary>
        public static MetierMvt LoadFromMetierMvtTag(ContexteMetier ContexteMetier, string Tag)
        {
            MetierMvt mvt = new MetierMvt();
            HashSet<long> entetes = new HashSet<long>();
            ContexteMetier.SQLReader(string.Format("SELECT no_mvtent, no_mvtmagasin, typeent FROM mvtmagasin WHERE lower(tag) = '{0}'", StringSQL.AddSlash(Tag.ToLower())), row =>
            {
                entetes.Add(row.DataReader.GetInt64(0));
                mvt._MvtMagasins[row.DataReader.GetInt64(1)] = row.DataReader.GetInt32(2);
            });
            if (entetes.Count != 1)
                return null;
            mvt.No_MvtEnt = entetes.First();
            return mvt;
        }

        /// <summary>
        /// Les numéros des mouvements de magasin chargés du type donné
        /// </summary>
        public List<long> GetMvtMagasinsNoMvtMagasins(TypeRealMvt Type)
        {
            return _MvtMagasins.Where(m => m.Value == (int)Type).Select(m => m.Key).ToList();
        }

        /// <summary>
        /// Porte sur les détails du transfert les quantités lues par code barre (la quantité du mouvement, son sens et sa
        /// date) ; Valider passe le transfert en validé (maj = 2). Les instructions supplémentaires partent dans la même opération.
        /// </summary>
        public static NoReturns MiseTransfertBarre(ContexteMetier ContexteMetier, List<CodeQte> Codes, long No_MvtMagasin, ref ULog Log, DateTime Date, bool Valider, TypeUniversalMvt SousType, string Libelle, int Sens, Instructions Supplementaires)
        {
            Log.Info("Mise à jour du transfert {0} {1}", No_MvtMagasin, Libelle);
            Instructions instructions = new Instructions();
            foreach (IGrouping<string, CodeQte> code in Codes.GroupBy(c => c.Code.Trim().ToLower()))
            {
                object no_mvtdet = ContexteMetier.SQLReader(string.Format("SELECT d.no_mvtdet FROM mvtdet AS d JOIN mvtlig AS l ON (l.no_mvtlig = d.no_mvtlig) JOIN article AS a ON (a.no_article = d.no_article) " +
                    "JOIN critcode AS cc ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille) JOIN code AS c ON (c.no_code = cc.no_code) " +
                    "WHERE l.no_mvtmagasin = {0} AND lower(c.code) = '{1}' ORDER BY d.no_mvtdet LIMIT 1", No_MvtMagasin, StringSQL.AddSlash(code.Key)));
                if (no_mvtdet == null)
                {
                    Log.Error("Le code {0} n'est pas dans le transfert {1}", code.Key, No_MvtMagasin);
                    continue;
                }
                Fields fields = new Fields { new Field("qt_mvt", code.Sum(c => c.Qte)), new Field("t_sens", Sens), new Field("t_datevaleur", Date) };
                if (Valider)
                    fields.Add(new Field("t_maj", 2));
                instructions.Add(new InstructionUpdate("mvtdet", fields, Convert.ToString(no_mvtdet)));
            }
            Fields entete = new Fields { new Field("datevaleur", Date), new Field("soustype", SousType) };
            if (Valider)
                entete.Add(new Field("maj", 2));
            instructions.Add(new InstructionUpdate("mvtmagasin", entete, No_MvtMagasin.ToString()));
            instructions.Add(Supplementaires);
            return ContexteMetier.SendToReplicateur(instructions);
        }
    }

    /// <summary>
    /// Soldes (démarques) : soldeentete et ses magasins
    /// </summary>
    public class MetierSolde
    {
        public static void MasseDelete(ContexteMetier ContexteMetier, long No_SoldeEntete)
        {
            SQLFunctions.Execute(ContexteMetier,
                "DELETE FROM soldemagasin WHERE no_soldeentete = " + No_SoldeEntete,
                "DELETE FROM soldeentete WHERE no_soldeentete = " + No_SoldeEntete);
        }
    }
}
