/*
 * Message carrying an integer elevation mask with a fixed Type, built from an int or parsed from a
 * JSON body.
 */
using System;
using RabbitMQ.Client;
using MessageQueue;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct ElevationMaskMessage : IMessage
    {
        public MessageType Type => MessageType.ElevationMask;
        public int ElevationMask { get; set; }

        public ElevationMaskMessage(byte[] message)
        {
            ElevationMaskMessage temp = JsonSerializer.Deserialize<ElevationMaskMessage>(MessageQueue.TextEncoding.GetString(message));
            ElevationMask = temp.ElevationMask;
        }

        public ElevationMaskMessage(int mask)
        {
            ElevationMask = mask;
        }
    }
}
