using logger;

namespace RepMetier
{
    /// <summary>
    /// Un objet métier et son journal
    /// </summary>
    public partial class CMetier
    {
        public ULog Logs { get; set; } = ULog.ThreadLog;
    }
}
