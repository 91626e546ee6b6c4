/*
 * Carries one Installed flag under the MoxaStatus type; only a bool constructor exists, none for
 * decoding.
 */
using Models;
using System;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct MoxaStatusMessage : IMessage
    {
        public MessageType Type => MessageType.MoxaStatus;
        public bool Installed { get; set; }


        public MoxaStatusMessage(bool status)
        {
            Installed = status;
        }

    }
}
