using System;
using System.Collections.Generic;
using Listes;

namespace PlanAchat
{
    /// <summary>
    /// Les chiffres d'une taille ou d'une combinaison d'axes d'un plan d'achats (NiveauxDetail : ses clés)
    /// </summary>
    public class DonneesPlan
    {
        public string Taille = "";
        public int StockDeb, StockFin, Cde, Vte, Vts, StockEncours, QteRestCde;
        public decimal PaDeb, PaFin, PaCde, PaVte, PaVts, PaEncours, PaRestCde, Ca, Remise, Solde;
        public List<string> NiveauxDetail = new List<string>();
    }

    /// <summary>
    /// Les lignes des droits aux achats lues pour les panneaux InfoPlan, et les chiffres par taille
    /// </summary>
    public class ItemsEventArgs : EventArgs
    {
        public BListViewItemCollection Items { get; }
        public Dictionary<int, DonneesPlan> DicTaille { get; }

        public ItemsEventArgs(BListViewItemCollection Items, Dictionary<int, DonneesPlan> DicTaille)
        {
            this.Items = Items;
            this.DicTaille = DicTaille;
        }
    }
}
