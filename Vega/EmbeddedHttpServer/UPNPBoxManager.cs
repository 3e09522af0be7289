/*
 * Maps the server's listening ports on each NAT router that Mono.Nat discovery reports, and
 * removes those mappings on Stop. Start subscribes OnDeviceFound and then starts discovery. Each
 * device found gets one TCP mapping per directive in CurrentlyListenOn at that moment. The
 * mappings are recorded in _Mappings so that Stop can delete them. _Mappings is also the lock
 * shared by the discovery callback and Stop.
 */
using System.Collections.Generic;
using Mono.Nat;

namespace EmbeddedHttpServer
{
    /// <summary>
    /// Redirige les ports d'écoute du serveur sur les routeurs UPnP / NAT-PMP trouvés.
    /// </summary>
    internal class UPNPBoxManager
    {
        private readonly HttpServer _Server;
        private readonly string _ServiceName;
        private int _DevicesFound;
        private readonly List<KeyValuePair<INatDevice, Mapping>> _Mappings = new List<KeyValuePair<INatDevice, Mapping>>();

        /// <param name="isTLR">sens non repris : rien dans la partie ne le lit</param>
        public UPNPBoxManager(HttpServer server, bool isTLR, string serviceName)
        {
            _Server = server;
            _ServiceName = serviceName;
        }

        public void Start()
        {
            _Server.Logs.Info("recherche d'un routeur UPnP pour {0}", _ServiceName);
            // The handler is attached before discovery starts, so a device reported as soon as
            // discovery begins still reaches OnDeviceFound.
            NatUtility.DeviceFound += OnDeviceFound;
            NatUtility.StartDiscovery();
        }

        public void Stop()
        {
            // Discovery stops and the handler is detached first. The recorded mappings are then
            // removed under the lock the callback also takes.
            NatUtility.StopDiscovery();
            NatUtility.DeviceFound -= OnDeviceFound;
            lock (_Mappings)
            {
                // _DevicesFound counts the devices reported since the last Stop and is reset
                // below.
                if (_DevicesFound == 0)
                    _Server.Logs.Info("aucun routeur UPnP trouvé : aucun port redirigé pour {0}", _ServiceName);
                // les points d'écoute sont déjà fermés : on retire les redirections retenues
                foreach (KeyValuePair<INatDevice, Mapping> map in _Mappings)
                    map.Key.DeletePortMap(map.Value);
                _Mappings.Clear();
                _DevicesFound = 0;
            }
        }

        private void OnDeviceFound(object sender, DeviceEventArgs e)
        {
            lock (_Mappings)
            {
                _DevicesFound++;
                foreach (ListenAddressDirective lad in _Server.CurrentlyListenOn)
                {
                    // Public and private ports are equal, the lifetime is 0 and the description is
                    // the service name. With port 8080, the router forwards its TCP 8080 to port
                    // 8080 on this host.
                    Mapping mapping = new Mapping(Protocol.Tcp, lad.Port, lad.Port, 0, _ServiceName);
                    e.Device.CreatePortMap(mapping);
                    _Mappings.Add(new KeyValuePair<INatDevice, Mapping>(e.Device, mapping));
                    _Server.Logs.Info("port {0} redirigé par le routeur pour {1}", lad.Port, _ServiceName);
                }
            }
        }
    }
}
