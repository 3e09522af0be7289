using System.ComponentModel;

namespace EmbeddedHttpServer
{
    /// <summary>
    /// Distingue le type de visite
    /// </summary>
    public enum LinkType
    {
        /// <summary>
        /// Descriptions hold the display labels. Reordering the members changes their numeric
        /// values.
        /// </summary>
        [Description("Boucle locale")]
        Local,
        [Description("Machine")]
        Host,
        [Description("Lien local")]
        LAN,
        [Description("Lien distant")]
        WAN
    }
}
