/*
 * Describes a network port's protocol and its socket and endpoint strings, identified as the
 * NetworkPort model.
 */
using System;

namespace Models
{
    public class NetworkPort : IModel, IEquatable<NetworkPort>
    {
        public enum NetworkProtocol
        {
            /// <summary>
            /// NONE is -1, so TCP is 0, UDP is 1 and TCP_SERVER is 2.
            /// </summary>
            NONE = -1,
            TCP,
            UDP,
            TCP_SERVER
        }

        public ModelId Id => ModelId.NetworkPort;

        public Port Port { get; set; }

        public NetworkProtocol Protocol { get; set; }

        public string Socket { get; set; }

        public string Endpoint { get; set; }

        public bool Equals(NetworkPort networkPort)
        {
            // Compares all four settings; Id is fixed and left out.
            return Port == networkPort.Port &&
                Protocol == networkPort.Protocol &&
                Socket == networkPort.Socket &&
                Endpoint == networkPort.Endpoint;
        }
    }
}
