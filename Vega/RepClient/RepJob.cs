using RepCommon.Constantes;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Un envoi d'instructions au réplicateur, dans la transaction nommée s'il y en a une
    /// </summary>
    public class RepJob
    {
        public Instructions Instructions { get; set; } = new Instructions();
        public RepPriorities Priorities { get; set; } = RepPriorities.Standard;
        public JobTypes JobTypes { get; set; } = JobTypes.PlusRapide;
        public string[] No_Magasins { get; set; }
        public bool Differee { get; set; }
        public string NomDeTransation { get; set; } = "";
    }

    /// <summary>
    /// Un travail confié au réplicateur pour plus tard
    /// </summary>
    public class RepQueuedWork : SerializableXml<RepQueuedWork>
    {
    }
}
