using System;

namespace EmbeddedHttpServer.Constants
{
    /// <summary>
    /// Liste des méthodes de compression supportées.
    /// </summary>
    [Flags]
    public enum HttpCompressionMethod
    {
        /// <summary>
        /// Values are separate bits, so a set of methods can be combined; none is the empty set.
        /// </summary>
        none = 0,
        deflate = 1,
        gzip = 2
    }
}
