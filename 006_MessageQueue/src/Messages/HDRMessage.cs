/*
 * Turns HDR on or off together with an HDRFrequencyBand, built from the two values or decoded from
 * JSON.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct HDRMessage : IMessage
    {
        public MessageType Type => MessageType.SetHDR;
        public bool HDREnabled { get; set; }
        public HDRFrequencyBand Frequency { get; set; }

        public HDRMessage(byte[] message)
        {
            // The decoded copy goes through the default struct constructor, so fields absent from
            // the payload come back as false and default(HDRFrequencyBand).
            var hdrMessage = JsonSerializer.Deserialize<HDRMessage>
                (MessageQueue.TextEncoding.GetString(message));

            HDREnabled = hdrMessage.HDREnabled;
            Frequency = hdrMessage.Frequency;
        }

        public HDRMessage(bool enabled, HDRFrequencyBand frequency)
        {
            HDREnabled = enabled;
            Frequency = frequency;
        }
    }
}
