/*
 * Carries a service name under the ServiceReady message type; the name is free text and is not
 * checked.
 */
using System;

namespace MessageQueue.Messages
{
    public struct ServiceReady : IMessage
    {
        public MessageType Type => MessageType.ServiceReady;
        public string Service { get; set; }

        public ServiceReady(string service)
        {
            Service = service;
        }
    }
}
