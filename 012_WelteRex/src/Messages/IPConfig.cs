/*
 * Decodes an IP configuration message: an interface, an addressing mode, and then the address,
 * netmask and gateway strings, each read with the same size argument of 16.
 */
using System;

namespace WelteRex.Messages
{
    public class IPConfig
    {
        public Interface name;
        public Mode mode;
        public string ip;
        public string netmask;
        public string gateway;

        public IPConfig(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.IPConfig)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            name = message.getEnum<Interface>();
            mode = message.getEnum<Mode>();
            ip = message.getDynamicString(16);
            netmask = message.getDynamicString(16);
            gateway = message.getDynamicString(16);
        }

        public enum Mode
        {
            DHCP = 1,
            Static = 2,
        }

        public enum Interface
        {
            /// <summary>
            /// Only one interface code is defined, and it must match the value the payload carries.
            /// </summary>
            ETHA = 2
        }
    }
}
