/*
 * Holds LAN settings: a DHCP flag plus IP address, subnet, gateway and DNS as strings, given
 * directly or decoded from JSON.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct LanMessage : IMessage
    {
        public MessageType Type => MessageType.Lan;
        public bool Dhcp { get; set; }
        public string IpAddress { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public string Dns { get; set; }

        public LanMessage(byte[] message)
        {
            // Reads the bytes as UTF-8 directly rather than through MessageQueue.TextEncoding; the
            // addresses stay plain strings and are not parsed here.
            var lanMessage = JsonSerializer.Deserialize<LanMessage>(Encoding.UTF8.GetString(message));

            Dhcp = lanMessage.Dhcp;
            IpAddress = lanMessage.IpAddress;
            Subnet = lanMessage.Subnet;
            Gateway = lanMessage.Gateway;
            Dns = lanMessage.Dns;
        }

        public LanMessage(bool dhcp, string ipAddress, string subnet, string gateway, string dns)
        {
            Dhcp = dhcp;
            IpAddress = ipAddress;
            Subnet = subnet;
            Gateway = gateway;
            Dns = dns;
        }
    }

}
