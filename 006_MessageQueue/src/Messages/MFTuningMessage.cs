/*
 * Sets MF tuning either to automatic or to a fixed Frequency; the constructors cover the
 * automatic, fixed-frequency and decoded forms.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class MFTuningMessage : IMessage
    {
        public MessageType Type => MessageType.MFTuning;
        public double Frequency { get; set; }
        public bool Automatic { get; set; }

        public MFTuningMessage()
        {
            Automatic = true;
        }

        public MFTuningMessage(byte[] message)
        {
            // The temporary is built by the parameterless constructor, so Automatic is true unless
            // the payload sets it.
            var mfTuningState = JsonSerializer.Deserialize<MFTuningMessage>(MessageQueue.TextEncoding.GetString(message));
            Frequency = mfTuningState.Frequency;

            Automatic = mfTuningState.Automatic;
        }

        public MFTuningMessage(double frequency)
        {
            Frequency = frequency;
        }
    }
}
