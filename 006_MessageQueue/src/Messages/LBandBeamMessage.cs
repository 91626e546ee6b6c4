/*
 * Selects how the L-band beam is chosen: AUTO, MANUAL with a named Beam, or USER with a frequency
 * and baud. Each mode has its own constructor, and the byte[] constructor decodes any of them from
 * JSON.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class LbandBeamMessage : IMessage
    {
        public MessageType Type => MessageType.LBandBeam;
        public LBandMode Mode { get; set; }
        public string Beam { get; set; }
        public double UserBeamFrequency { get; set; }
        public int Baud { get; set; }

        public LbandBeamMessage(byte[] message)
        {
            // The serializer builds the temporary through the parameterless constructor, so a
            // payload without Mode decodes as AUTO.
            var lbandMessage = JsonSerializer.Deserialize<LbandBeamMessage>
                (MessageQueue.TextEncoding.GetString(message));

            Mode = lbandMessage.Mode;
            Beam = lbandMessage.Beam;
            UserBeamFrequency = lbandMessage.UserBeamFrequency;
            Baud = lbandMessage.Baud;
        }

        public LbandBeamMessage()
        {
            Mode = LBandMode.AUTO;
        }

        public LbandBeamMessage(string beam)
        {
            Mode = LBandMode.MANUAL;
            Beam = beam;
        }

        public LbandBeamMessage(double frequency, int baud)
        {
            Mode = LBandMode.USER;

            UserBeamFrequency = frequency;
            Baud = baud;
        }
    }
}
