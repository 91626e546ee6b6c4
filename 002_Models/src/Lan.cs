/*
 * Holds LAN settings, a DHCP flag plus address, subnet, gateway and DNS strings; two instances are
 * equal when all five match.
 */
using System;

namespace Models
{
    /// <summary>
    /// This class defines the Lan model.
    /// </summary>
    public class Lan : IEquatable<Lan>
    {
        public bool Dhcp { get; set; }
        public string IpAddress { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public string Dns { get; set; }

        public bool Equals(Lan other)
        {
            // The strings use ==, which compares their text and treats two nulls as equal.
            return Dhcp == other.Dhcp
                && IpAddress == other.IpAddress
                && Subnet == other.Subnet
                && Gateway == other.Gateway
                && Dns == other.Dns;
        }
    }
}
