/*
 * Keeps connection and request counters for each listen point, creates them on first use, and can
 * produce a detached snapshot. The lock guards only the dictionary. Callers update the public
 * fields of the IOStats they get back, and Copy reads those values under the same lock.
 */
using System.Collections.Generic;

namespace EmbeddedHttpServer
{
    /// <summary>
    /// Compteurs d'un point d'écoute.
    /// </summary>
    public class IOStats
    {
        public long Connections;
        public long Requests;
    }

    /// <summary>
    /// Compteurs de chaque point d'écoute.
    /// </summary>
    public class IOStatsCollection
    {
        private readonly Dictionary<ListenAddressDirective, IOStats> _Stats = new Dictionary<ListenAddressDirective, IOStats>();

        /// <summary>
        /// Vrai pour une copie (instantané) des compteurs.
        /// </summary>
        public bool IsCopy { get; }

        public IOStatsCollection(bool isCopy)
        {
            IsCopy = isCopy;
        }

        public IOStats GetOrCreateForLAD(ListenAddressDirective lad)
        {
            lock (_Stats)
            {
                IOStats stats;
                // Keyed by the value equality of the ListenAddressDirective struct, so two
                // directives with equal address, port and SSL flag share one counter.
                if (!_Stats.TryGetValue(lad, out stats))
                    _Stats[lad] = stats = new IOStats();
                return stats;
            }
        }

        public IOStatsCollection Copy()
        {
            IOStatsCollection copy = new IOStatsCollection(true);
            lock (_Stats)
            {
                foreach (KeyValuePair<ListenAddressDirective, IOStats> kv in _Stats)
                    copy._Stats[kv.Key] = new IOStats { Connections = kv.Value.Connections, Requests = kv.Value.Requests };
            }
            return copy;
        }
    }
}
