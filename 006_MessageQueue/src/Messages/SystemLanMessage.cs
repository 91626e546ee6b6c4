/*
 * Holds LAN settings (a DHCP flag, plus IP address, subnet, gateway and DNS as strings) with a
 * command string and a command list that the constructor starts empty. SetMessage overwrites all
 * five settings from an ASCII-decoded JSON payload. The address strings are copied as they are,
 * with no format checks.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class SystemLanMessage : IMessage
    {
        public MessageType Type => MessageType.SystemLan;
        public bool Dhcp { get; set; }
        public string IpAddress { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public string Dns { get; set; }

        public string Command { get; set; }

        public List<string> Commands { get; set; }


        public SystemLanMessage()
        {
            Command = string.Empty;
            Commands = new List<string>();
        }

        public void SetMessage(byte[] message)
        {
            // A string property missing from the JSON comes back null and overwrites any value set
            // earlier, and a missing Dhcp becomes false.
            var value = JsonSerializer.Deserialize<SystemLanMessage>(Encoding.ASCII.GetString(message));
            Dhcp = value.Dhcp;
            IpAddress = value.IpAddress;
            Subnet = value.Subnet;
            Gateway = value.Gateway;
            Dns = value.Dns;

        }
    }
}
