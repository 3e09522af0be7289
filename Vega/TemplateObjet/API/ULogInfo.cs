using System.Linq;
using logger;

namespace TemplateObjet.API
{
    /// <summary>
    /// Le résumé d'un journal de traitement
    /// </summary>
    public class ULogInfo : SerializableXml<ULogInfo>
    {
        public string Name { get; set; }

        public ULogInfo()
        {
        }

        public ULogInfo(ULog Log)
        {
            Name = Log?.Name;
        }
    }

    public static class SUlogInfo
    {
        public static ULogInfo GetUlogInfo(ULog Log)
        {
            return new ULogInfo(Log);
        }

        /// <summary>
        /// Le renvoi au journal du traitement, à joindre à un message
        /// </summary>
        public static string GetLien(ULog Log)
        {
            return Log == null ? "" : string.Format("Journal : {0} ({1})", Log.Name, Log.ProcessId);
        }
    }
}
