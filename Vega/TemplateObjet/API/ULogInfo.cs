using System;
using logger;

namespace TemplateObjet.API
{
    /// <summary>
    /// Ce qui désigne le journal d'un traitement : journal, processus, date et réplicateur, et ce qu'il contient
    /// </summary>
    public class ULogInfo : SerializableXml<ULogInfo>
    {
        public string CtxID { get; set; }
        public string CtxLogId { get; set; }
        public DateTime? Date { get; set; }
        public int NUR { get; set; } = -1;
        public bool HasErrors { get; set; }
        public bool HasWarning { get; set; }

        public ULogInfo()
        {
        }

        public ULogInfo(ULog Log)
        {
            CtxID = Log.Name;
            CtxLogId = Log.ProcessId;
            Date = DateTime.Today;
            NUR = Log.LogSystem.NUR;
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
