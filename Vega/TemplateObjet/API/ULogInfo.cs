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
    }
}
