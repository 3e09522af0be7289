using System.Collections.Generic;
using logger;

namespace RepMetier
{
    /// <summary>
    /// Un objet métier et son journal
    /// </summary>
    public abstract partial class CMetier
    {
        public ULog Logs { get; set; } = ULog.ThreadLog;
    }

    /// <summary>
    /// Objet métier qui arrondit ses prix selon les options
    /// </summary>
    public interface IOptionOArondi
    {
    }

    /// <summary>
    /// Sur quoi porte une variation de quantité ou de prix
    /// </summary>
    public enum VariationArt
    {
        ArticleBase
    }

    /// <summary>
    /// Référence visée par un critère d'achat
    /// </summary>
    public enum BinCode
    {
        AnyRef
    }

    /// <summary>
    /// Les groupes de magasins : un magasin hors de tout groupe est seul dans le sien
    /// </summary>
    public static class ListGroup
    {
        public class Group
        {
            public long No_groupe;
            public bool AllMagasin;
            public bool OtherMagasin;
            public List<long> List_no_mag = new List<long>();
        }

        public class GroupsOfMag
        {
            public readonly Dictionary<long, Group> Groups = new Dictionary<long, Group>();

            public Group this[long No_Magasin] => Groups.TryGetValue(No_Magasin, out Group group) ? group : new Group { No_groupe = No_Magasin, List_no_mag = { No_Magasin } };
        }

        /// <summary>
        /// Les groupes, par numéro de groupe
        /// </summary>
        public static Dictionary<long, Group> ListGroupOfMag { get; } = new Dictionary<long, Group>();

        /// <summary>
        /// Le groupe de chaque magasin, par numéro de magasin
        /// </summary>
        public static GroupsOfMag ListMagOfGroup { get; } = new GroupsOfMag();
    }
}
