/*
 * Carries a PCADL channel number and its frequency under the GetPCADLChannel type. It can be
 * created empty, hold only a Channel, be decoded in a constructor, or be refilled in place by
 * SetMessage.
 */
using Models;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class PCADLChannelFrequencyMessage : IMessage
    {

        public MessageType Type => MessageType.GetPCADLChannel;
        public int Channel { get; set; }
        public double Frequency { get; set; }

        public PCADLChannelFrequencyMessage()
        {
        }

        /// <summary>
        /// Copies both Channel and Frequency from the payload.
        /// </summary>
        public PCADLChannelFrequencyMessage(byte[] message)
        {
            var channelFrequencyMessage = JsonSerializer.Deserialize<PCADLChannelFrequencyMessage>(MessageQueue.TextEncoding.GetString(message));
            Channel = channelFrequencyMessage.Channel;
            Frequency = channelFrequencyMessage.Frequency;
        }

        public PCADLChannelFrequencyMessage(int channel)
        {
            Channel = channel;
        }

        public void SetMessage(byte[] message)
        {
            // SetMessage decodes the bytes as ASCII rather than through MessageQueue.TextEncoding,
            // so any byte above 0x7F turns into a question mark.
            var channelFrequencyMessage = JsonSerializer.Deserialize<PCADLChannelFrequencyMessage>(Encoding.ASCII.GetString(message));

            Channel = channelFrequencyMessage.Channel;
            Frequency = channelFrequencyMessage.Frequency;
        }
    }

}
