/*
 * Decodes a network status message made of two counted lists: the interfaces, each with a device
 * and three address strings, followed by the server strings.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class IPStatus
    {
        public List<Interface> interfaces;
        public List<string> servers;

        public IPStatus(NBFMessage message)
        {
            message.restartRead();

            if (message.messageID != MessageID.IPStatus)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            // The local names match the fields, so the fields are reached through this; the locals
            // hold only the counts.
            uint interfaces = message.getULong();
            this.interfaces = new List<Interface>();
            for (uint i = 0; i < interfaces; ++i)
            {
                Interface item = new Interface();
                item.device = message.getEnum<NetworkDevice>();
                item.address = message.getDynamicString(16);
                item.netmask = message.getDynamicString(16);
                item.gateway = message.getDynamicString(16);
                this.interfaces.Add(item);
            }

            uint servers = message.getULong();
            this.servers = new List<string>();
            for (uint i = 0; i < servers; ++i)
            {
                // Every server string is read, even an empty one, so the position stays correct;
                // only non-empty strings are kept, so servers can be shorter than its count.
                // Example: a count of 3 with one empty string gives two servers.
                string server = message.getDynamicString(16);
                if (server.Length > 0)
                {
                    this.servers.Add(server);
                }
            }
        }

        public enum NetworkDevice
        {
            ETHA = 2,
            WIFI = 10
        }

        public struct Interface
        {
            public NetworkDevice device;
            public string address;
            public string netmask;
            public string gateway;
        }
    }
}
