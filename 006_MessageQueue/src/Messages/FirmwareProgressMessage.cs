/*
 * Message reporting firmware upgrade progress: whether it is complete, whether it succeeded, a
 * message text and an integer progress. Apart from the default struct, it is only built by parsing
 * a JSON body.
 */
using System;
using RabbitMQ.Client;
using MessageQueue;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct FirmwareProgressMessage : IMessage
    {
        public MessageType Type => MessageType.FMSUpgradeProgress;

        public bool Complete { get; set; }

        public bool Success { get; set; }

        public string Message { get; set; }

        public int Progress {get;set;}

        /// <summary>
        /// Copies each of the four properties from a parsed copy.
        /// </summary>
        public FirmwareProgressMessage(byte[] message)
        {
            FirmwareProgressMessage temp = JsonSerializer.Deserialize<FirmwareProgressMessage>(MessageQueue.TextEncoding.GetString(message));
            this.Complete = temp.Complete;
            this.Success = temp.Success;
            this.Message = temp.Message;
            Progress = temp.Progress;
        }
    }
}
