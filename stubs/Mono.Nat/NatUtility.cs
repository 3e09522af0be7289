// Tient lieu de : la bibliothèque Mono.Nat (découverte des routeurs UPnP / NAT-PMP et redirection de ports),
// qu'aucun registre ne sert. Seul ce qu'appelle EmbeddedHttpServer.UPNPBoxManager y figure.
// Il n'y a pas de routeur ici et aucun paquet de découverte n'est émis : la découverte ne trouve aucun appareil.
using System;

namespace Mono.Nat
{
    public enum Protocol
    {
        Tcp,
        Udp
    }

    /// <summary>
    /// Une redirection de port demandée au routeur.
    /// </summary>
    public class Mapping
    {
        public Protocol Protocol { get; }
        public int PrivatePort { get; }
        public int PublicPort { get; }
        public int Lifetime { get; }
        public string Description { get; }

        public Mapping(Protocol protocol, int privatePort, int publicPort, int lifetime, string description)
        {
            Protocol = protocol;
            PrivatePort = privatePort;
            PublicPort = publicPort;
            Lifetime = lifetime;
            Description = description;
        }
    }

    /// <summary>
    /// Un routeur trouvé.
    /// </summary>
    public interface INatDevice
    {
        void CreatePortMap(Mapping mapping);
        void DeletePortMap(Mapping mapping);
    }

    public class DeviceEventArgs : EventArgs
    {
        public INatDevice Device { get; }

        public DeviceEventArgs(INatDevice device)
        {
            Device = device;
        }
    }

    /// <summary>
    /// Découverte des routeurs : sans routeur sur cette machine, DeviceFound n'est jamais levé.
    /// </summary>
    public static class NatUtility
    {
        public static event EventHandler<DeviceEventArgs> DeviceFound;

        public static void StartDiscovery()
        {
        }

        public static void StopDiscovery()
        {
        }
    }
}
