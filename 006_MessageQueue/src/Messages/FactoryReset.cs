/*
 * Two fixed-Type messages: a factory-reset request with an LBandOnly flag, and a notification with
 * a BlockNotification flag. Each can be built from its flag or parsed from a JSON body.
 */
using System;
using MessageQueue;
using RabbitMQ.Client;
using System.Text.Json;

namespace MessageQueue.Messages 
{
    public struct FactoryResetMessage : IMessage
    {
        public MessageType Type => MessageType.FactoryReset;

        public bool LBandOnly { get; set; }

        public FactoryResetMessage(byte[] message)
        {
            // Decode does the same text-then-JSON parsing that the notification's constructor
            // spells out.
            FactoryResetMessage temp = MessageQueue.Decode<FactoryResetMessage>(message);
            this.LBandOnly = temp.LBandOnly;
        }
        public FactoryResetMessage(bool lbandOnly)
        {
            LBandOnly = lbandOnly;
        }
    }

    public struct FactoryResetNotification : IMessage
    {
        public MessageType Type => MessageType.FactoryResetNotification;

        public bool BlockNotification { get; set; }

        public FactoryResetNotification(byte[] message)
        {
            FactoryResetNotification temp = JsonSerializer.Deserialize<FactoryResetNotification>(MessageQueue.TextEncoding.GetString(message));
            BlockNotification = temp.BlockNotification;
        }
        public FactoryResetNotification(bool blockNotification)
        {
            BlockNotification = blockNotification;
        }
    }
}
