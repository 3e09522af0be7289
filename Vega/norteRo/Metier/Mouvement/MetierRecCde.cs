/*
 * Collects order numbers and received quantities, then on each Sauvegarde writes them into one
 * reception and adds each quantity to the delivered count of a matching order detail. The
 * reception is built on the first Sauvegarde with data, so the setters only take effect if called
 * before it. Pending quantities are cleared after each save, so later Add calls form a new batch
 * on the same reception. Cloture closes the reception if one was made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Réception sur commandes : les quantités reçues font une réception (entmvt) liée à la première commande
    /// </summary>
    public class MetierRecCde
    {
        /// <summary>
        /// One received quantity for a model criterion and a size, with an optional store and
        /// optional prices.
        /// </summary>
        private class Recu
        {
            public long No_CritMod, No_LibTaille;
            public int Qte;
            public long? No_Magasin;
            public decimal? PCF, PA, PV;
        }

        private readonly List<long> _Commandes = new List<long>();
        private readonly List<Recu> _Recus = new List<Recu>();
        private MetierEntrer _Reception;
        private long? _NoMagasin, _FournisseurDefaut, _NoCollection, _DefautNoCollection;
        private DateTime _DateEnt = DateTime.Today;
        private TypeMvt _FlagType = TypeMvt.EnRecCde;
        private string _TagMeta = "", _Tag, _Libelle = "";
        internal decimal _CoefPa = 1;

        public void AddEntCde(ContexteMetier ContexteMetier, long? No_EntCde)
        {
            if (No_EntCde.HasValue)
                _Commandes.Add(No_EntCde.Value);
        }

        public void AddEntCde(ContexteMetier ContexteMetier, List<long> No_EntCdes)
        {
            _Commandes.AddRange(No_EntCdes);
        }

        public void SetFournisseurDefaut(long No_Fournisseur) { _FournisseurDefaut = No_Fournisseur; }
        public void SetMagasinReception(long? No_Magasin) { _NoMagasin = No_Magasin; }
        public void SetAllDateEnt(DateTime Date) { _DateEnt = Date; }
        public void SetAllFlagType(TypeMvt Type) { _FlagType = Type; }
        public void SetAllNoCollection(long No_Collection) { _NoCollection = No_Collection; }
        public void SetDefautNoCollection(long No_Collection) { _DefautNoCollection = No_Collection; }
        public void SetAllTagMeta(string TagMeta) { _TagMeta = TagMeta; }
        public void SetAllTag(string Tag) { _Tag = Tag; }
        public void SetAllLibelle(string Libelle) { _Libelle = Libelle; }
        public void SetAllCoefPa(decimal CoefPa) { _CoefPa = CoefPa; }

        public void Add(long No_CritMod, long No_LibTaille, int Qte, long? No_Magasin, decimal? PCF, decimal? PA, decimal? PV)
        {
            _Recus.Add(new Recu { No_CritMod = No_CritMod, No_LibTaille = No_LibTaille, Qte = Qte, No_Magasin = No_Magasin, PCF = PCF, PA = PA, PV = PV });
        }

        /// <summary>
        /// Écrit les quantités reçues depuis la dernière sauvegarde et les ajoute aux livrées (qt_liv) des lignes des
        /// commandes, d'abord à celles qui restent à livrer ; rien sans commande ni quantité
        /// </summary>
        public void Sauvegarde(ContexteMetier ContexteMetier, object Options = null)
        {
            // With no order or no quantity nothing is written, and pending quantities are kept for
            // a later call.
            if (_Commandes.Count == 0 || _Recus.Count == 0)
                return;
            if (_Reception == null)
            {
                _Reception = MetierEntrer.CreateReception(ContexteMetier);
                // The reception is linked to the first order only, while the delivered updates
                // search all collected orders.
                _Reception._NoEntCde = _Commandes[0];
                _Reception.SetAllDateEnt(_DateEnt);
                _Reception.SetAllFlagType(_FlagType);
                _Reception.SetAllNoFournisseur(_FournisseurDefaut);
                // An explicit collection takes priority over the default one; with neither set, no
                // collection is applied.
                if ((_NoCollection ?? _DefautNoCollection).HasValue)
                    _Reception.SetAllNoCollection((_NoCollection ?? _DefautNoCollection).Value);
                _Reception.SetAllTagMeta(_TagMeta);
                _Reception.SetAllTag(_Tag);
                _Reception.SetAllLibelle(_Libelle);
                _Reception.SetAllCoefPa(_CoefPa);
                // The header store is taken from the first pending quantity, falling back to the
                // reception store, so one of them must be set.
                _Reception.AddEntete(_Recus[0].No_Magasin ?? _NoMagasin.Value);
            }
            Instructions livrees = new Instructions();
            // Grouping by criterion gives one reception line per criterion, with one detail per
            // received size.
            foreach (IGrouping<long, Recu> critere in _Recus.GroupBy(r => r.No_CritMod))
            {
                MetierEntrer.LigneEntree ligne = _Reception.AddLigne(ContexteMetier, null, critere.Key, null)[0];
                foreach (Recu recu in critere)
                {
                    ligne.AddDetail(ContexteMetier, recu.No_LibTaille, recu.PCF, recu.PA, recu.PV, recu.Qte);
                    // False sorts before true, so an order detail still due (qt_liv below qt_cde
                    // minus qt_ann) is chosen before a fully delivered one, with the lowest
                    // no_detcde breaking ties. For example, if detail 5 is fully delivered and
                    // detail 7 is still due, detail 7 receives the quantity. If no detail matches,
                    // no row changes.
                    livrees.Add(new InstructionUpdateWithCondition("detcde", new Field[] { new NumField("qt_liv", "qt_liv + " + recu.Qte) }, string.Format("no_detcde = (SELECT d.no_detcde " +
                        "FROM detcde AS d JOIN ligcde USING(no_ligcde) JOIN article AS a USING(no_article) WHERE no_entcde IN ({0}) AND a.no_critmod = {1} AND a.no_libtaille = {2} " +
                        "ORDER BY d.qt_liv >= d.qt_cde - d.qt_ann, d.no_detcde LIMIT 1)", string.Join(", ", _Commandes), recu.No_CritMod, recu.No_LibTaille), new Field[0]));
                }
            }
            // Clearing here means the next Sauvegarde writes only the quantities added after this
            // one.
            _Recus.Clear();
            _Reception.Sauvegarde(ContexteMetier, true);
            // The order updates are sent only after the reception itself has been saved.
            ContexteMetier.SendToReplicateur(livrees);
        }

        public void Cloture(ContexteMetier ContexteMetier)
        {
            _Reception?.Cloture(ContexteMetier);
        }
    }
}
