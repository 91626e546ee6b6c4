/*
 * Decodes a network port configuration into a port, a protocol and an endpoint string, and
 * compares two configurations field by field. The properties have public setters, so a decoded
 * instance can be edited and then compared with another.
 */
using System;

namespace WelteRex.Messages
{
    public class ICOMConfig : IEquatable<ICOMConfig>
    {
        /// <summary>
        /// Port that is to be set.
        /// </summary>
        public PhysicalPort Port { get; set; }

        /// <summary>
        /// Network Protocol to use for the port
        /// </summary>
        public NetProtocol Protocol { get; set; }

        /// <summary>
        /// Network endpoint (destination).
        /// </summary>
        public string Endpoint { get; set; }

        public ICOMConfig(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.ICOMConfig)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            Port = message.getEnum<PhysicalPort>();
            Protocol = message.getEnum<NetProtocol>();
            Endpoint = message.getDynamicString(80);
        }

        public enum NetProtocol
        {
            DISABLED = 1,
            TCP = 2,
            UDP = 3,
            TCP_SERVER = 4
        }

        /// <summary>
        /// A null other gives false; otherwise Port, Protocol and Endpoint must all match, with the
        /// endpoints compared as strings by value.
        /// </summary>
        public bool Equals(ICOMConfig other)
        {
            return other != null && Port == other.Port && Protocol == other.Protocol && Endpoint == other.Endpoint;
        }
    }
}
