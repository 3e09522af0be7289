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
        /// Le renvoi au journal du traitement, à joindre à un message : les arguments de ExeDirect qui l'ouvrent (journal, ULogInfo en base64 « url »)
        /// </summary>
        public static string GetLien(ULog Log)
        {
            return Log == null ? "" : "journal " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(GetUlogInfo(Log).ToXml())).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
