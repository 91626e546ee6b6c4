/*
 * Decodes an NTRIP configuration: port, type, protocol version, then four strings for endpoint,
 * mountpoint, user and password, and finally the bind interface. Every field is readonly, so an
 * instance always reflects the message it was built from.
 */
using System;

namespace WelteRex.Messages
{
    /// <summary>
    /// Holds NTRIP (Networked Transport of RTCM via Internet Protocol) configuration
    /// </summary>
    public class NTRIPConfig
    {
        public readonly PhysicalPort port;
        public readonly Type type;
        public readonly Protocol protocol;
        public readonly string endpoint;
        public readonly string mountpoint;
        public readonly string user;
        public readonly string password;
        public readonly Bind bindInterface;

        public NTRIPConfig(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.NTRIPConfig)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            port = message.getEnum<PhysicalPort>();
            type = message.getEnum<Type>();
            protocol = message.getEnum<Protocol>();
            // The strings are read back to back, so their order here must match the payload for
            // each later field to line up.
            endpoint = message.getDynamicString(80);
            mountpoint = message.getDynamicString(80);
            user = message.getDynamicString(30);
            password = message.getDynamicString(30);
            bindInterface = message.getEnum<Bind>();
        }

        /// <summary>
        /// Only one bind code is defined, so any other value from the payload has no named member.
        /// </summary>
        public enum Bind
        {
            All = 1
        }

        public enum Protocol
        {
            V1 = 1,
            V2 = 2
        }

        public enum Type
        {
            Disabled = 1,
            Client = 2,
            Server = 3
        }
    }
}
