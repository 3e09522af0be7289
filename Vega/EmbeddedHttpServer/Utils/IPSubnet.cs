/*
 * Represents an address range as a network address plus a mask and tests addresses against it byte
 * by byte. The constructor stores the address ANDed with the mask, so IsOnSubnet only has to mask
 * the candidate and compare.
 */
using System.Net;

namespace EmbeddedHttpServer.Utils
{
    /// <summary>
    /// Un sous-réseau IPv4 : adresse et masque.
    /// </summary>
    public class IPSubnet
    {
        private readonly byte[] _Network;
        private readonly byte[] _Mask;

        public IPAddress Address { get; }

        public IPSubnet(IPAddress address, IPAddress mask)
        {
            Address = address;
            _Mask = (mask ?? IPAddress.Broadcast).GetAddressBytes();
            _Network = address.GetAddressBytes();
            for (int i = 0; i < _Network.Length; i++)
                _Network[i] &= _Mask[i];
        }

        /// <summary>
        /// Indique si l'adresse appartient à ce sous-réseau.
        /// </summary>
        public bool IsOnSubnet(IPAddress addr)
        {
            byte[] bytes = addr.GetAddressBytes();
            // An address of another family, such as IPv6 against an IPv4 subnet, has a different
            // byte count and is rejected.
            if (bytes.Length != _Network.Length)
                return false;
            for (int i = 0; i < bytes.Length; i++)
            {
                if ((bytes[i] & _Mask[i]) != _Network[i])
                    return false;
            }
            return true;
        }
    }
}
