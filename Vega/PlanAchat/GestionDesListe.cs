using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ExtractionWindow;
using RepCommon;

namespace PlanAchat
{
    /// <summary>
    /// Les listes d'axes de la saisie d'un plan : visibles pour les axes de détail du plan, filtrées par son filtre, se partageant
    /// la hauteur. Un changement de choix (et ceux qu'il entraîne) lève une fois EvAvantChangeSelection avant, une fois EvChangeSelection après ;
    /// ActiveMove à false tait EvChangeSelection pendant que plusieurs listes bougent.
    /// </summary>
    public class GestionDesListe
    {
        private static readonly Dictionary<string, string[]> _Dispositions = new Dictionary<string, string[]>();
        private readonly List<BrowseRetract> _Liste = new List<BrowseRetract>();
        private bool _EnCours;
        private bool _Poste;

        public IEnumerable<BrowseRetract> Liste => _Liste;
        public ElementDeSaisie NiveauDetail { get; set; }
        public ElementDeSaisie NiveauSaisie { get; set; }
        public string FiltreXml { get; set; } = "";
        public bool ActiveMove { get; set; } = true;

        public event EventHandler EvChangeSelection;
        public event EventHandler EvAvantChangeSelection;
        public event EventHandler Enter;
        public event EventHandler Leave;

        public void Add(BrowseRetract Liste)
        {
            _Liste.Add(Liste);
            Liste.EvAvantChangeSelection += (sender, e) =>
            {
                if (_EnCours)
                    return;
                _EnCours = true;
                EvAvantChangeSelection?.Invoke(this, EventArgs.Empty);
            };
            Liste.EvChangeSelection += (sender, e) => Poste();
            Liste.Enter += (sender, e) => Enter?.Invoke(this, e);
            Liste.Leave += (sender, e) => Leave?.Invoke(this, e);
        }

        /// <summary>
        /// Lève EvChangeSelection quand la cascade des listes est finie
        /// </summary>
        private void Poste()
        {
            if (!ActiveMove || _Poste)
                return;
            Form fenetre = _Liste[0].FindForm();
            if (fenetre == null || !fenetre.IsHandleCreated)
            {
                OnEvChangeSelection();
                return;
            }
            _Poste = true;
            fenetre.BeginInvoke(new MethodInvoker(() =>
            {
                _Poste = false;
                OnEvChangeSelection();
            }));
        }

        public void OnEvChangeSelection()
        {
            _EnCours = false;
            EvChangeSelection?.Invoke(this, EventArgs.Empty);
        }

        public void Visible()
        {
            foreach (BrowseRetract liste in _Liste)
                liste.Visible = liste.ElementDeSaisie != ElementDeSaisie.Rien && (NiveauDetail & liste.ElementDeSaisie) == liste.ElementDeSaisie;
        }

        public void DefTaille(int Hauteur)
        {
            List<BrowseRetract> visibles = _Liste.Where(l => l.Visible).ToList();
            foreach (BrowseRetract liste in visibles)
                liste.Height = Math.Max(liste.TailleHeader + liste.Tailleligne, Hauteur / visibles.Count);
        }

        /// <summary>
        /// Chaque liste ne propose que les valeurs que retient le filtre du plan
        /// </summary>
        public void ApplicationFiltre()
        {
            FrontEndFilterComponent.Filtre filtre = FrontEndFilterComponent.Filtre.LoadFromXML(FiltreXml);
            foreach (BrowseRetract liste in _Liste)
            {
                List<string> valeurs = filtre?.Criteres.FirstOrDefault(c => c.Id == TagFiltre.Return(liste.ElementDeSaisie))?.Valeurs;
                liste.SqlAddWhere = valeurs != null && valeurs.Count > 0 ? liste.SqlChampDeReference.Trim() + " IN(" + StringSQL.GenerationIN(valeurs) + ")" : "";
            }
        }

        public void GeneListe()
        {
            foreach (BrowseRetract liste in _Liste.Where(l => l.Visible))
                liste.GeneListe();
            Poste();
        }

        /// <summary>
        /// Remet les listes dans l'ordre gardé sous ce nom (pour la session)
        /// </summary>
        public void Lecture(string Nom)
        {
            if (!_Dispositions.TryGetValue(Nom, out string[] noms))
                return;
            for (int i = 0; i < noms.Length; i++)
                foreach (BrowseRetract liste in _Liste.Where(l => l.Parent != null && l.Name == noms[i]))
                    liste.Parent.Controls.SetChildIndex(liste, i);
        }

        public void Sauvegarde(string Nom)
        {
            _Dispositions[Nom] = _Liste.Where(l => l.Parent != null).OrderBy(l => l.Parent.Controls.GetChildIndex(l)).Select(l => l.Name).ToArray();
        }
    }
}
