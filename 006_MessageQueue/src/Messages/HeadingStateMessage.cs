/*
 * Carries one heading on/off State under the HeadingState type, set directly or decoded from a
 * JSON payload.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct HeadingStateMessage : IMessage
    {
        public MessageType Type => MessageType.HeadingState;
        public bool State { get; set; }

        public HeadingStateMessage(byte[] message)
        {
            // Only State is copied; a payload without it decodes as false.
            var headingState = JsonSerializer.Deserialize<HeadingStateMessage>
               (MessageQueue.TextEncoding.GetString(message));

            State = headingState.State;
        }

        public HeadingStateMessage(bool state)
        {
            State = state;
        }
    }
}
