/*
 * Message carrying one flag, DisplayState, with a fixed Type; it is built from a bool or by
 * parsing a JSON body.
 */
using System;
using RabbitMQ.Client;
using MessageQueue;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct DisplayReadyMessage : IMessage
    {
        public MessageType Type => MessageType.DisplayReady;

        public bool DisplayState { get; set; }

        /// <summary>
        /// Parses the body as TextEncoding text, then copies DisplayState from the result.
        /// </summary>
        public DisplayReadyMessage(byte[] message)
        {
            DisplayReadyMessage temp = JsonSerializer.Deserialize<DisplayReadyMessage>(MessageQueue.TextEncoding.GetString(message));
            DisplayState = temp.DisplayState;
        }

        public DisplayReadyMessage(bool displayState)
        {
            DisplayState = displayState;
        }
    }
}
