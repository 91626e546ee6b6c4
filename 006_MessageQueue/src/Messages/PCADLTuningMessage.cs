/*
 * Carries a PCADL Channel, an FEC flag and a UHFProtocol; it is decoded in place through
 * SetMessage rather than through a byte[] constructor.
 */
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class PCADLTuningMessage : IMessage
    {
        public MessageType Type => MessageType.PCADLTuning;
        public int Channel { get; set; }
        public bool FEC { get; set; }
        public Models.UHFProtocol Protocol { get; set; }


        public PCADLTuningMessage() { }

        public void SetMessage(byte[] message)
        {
            // Reads the bytes as ASCII; the temporary is built by the parameterless constructor,
            // then its three fields are copied here.
            var temp = JsonSerializer.Deserialize<PCADLTuningMessage>
                (Encoding.ASCII.GetString(message));

            Channel = temp.Channel;
            FEC = temp.FEC;
            Protocol = temp.Protocol;
        }

        public PCADLTuningMessage(int tune)
        {
            Channel = tune;
        }
    }
}
