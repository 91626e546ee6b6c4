/*
 * Sends text commands to an IClient through MessageManagerBase and runs every received byte
 * through a single HemisphereDecoder, reporting acknowledgements apart from all other messages.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IO;

namespace Hemisphere
{
    public class HemisphereMessageManager : MessageManagerBase<HemisphereMessage, ManagerCommandResponse, string>
    {
        public HemisphereMessageManager(IClient client) : base(client) { }

        public Task<ManagerCommandResponse> Send(string command, CancellationToken token)
        {
            var begin = "\r\n";
            var end = "\r\n";
            var text = command.Trim();
            // trim is the command without a leading $ and PCSI, prefix: " $PCSI,1,5 " becomes
            // "1,5", the same form Acknowledge produces by rejoining an ACK body. The text sent on
            // the wire keeps the prefix.
            var trim = text.TrimStart('$');
            if (trim.StartsWith("PCSI,"))
            {
                trim = trim.Substring(5);
            }
            // Begin and End have to be added to avoid cross-talk. Technically the begin is only needed at the very first message.
            var bytes = Encoding.ASCII.GetBytes(begin + text + end);
            return base.Send(bytes, token, trim);
        }

        public Task<ManagerCommandResponse> Send(string command, TimeSpan timeout, int attempts = 1)
        {
            // Passes a factory that builds the framed send for whatever token the base supplies,
            // together with the timeout and attempt count.
            return base.Send((CancellationToken token) => Send(command, token), timeout, attempts);
        }

        /// <summary>
        /// A single decoder per manager keeps partial frames across ParseData calls, so a frame
        /// split between reads is still decoded.
        /// </summary>
        private HemisphereDecoder decoder = new HemisphereDecoder();

        protected override void ParseData(ReadOnlySpan<byte> data)
        {
            foreach (var dataByte in data)
            {
                if (decoder.Process(dataByte) == HemisphereDecoder.Status.CompleteMessage)
                {
                    // ACK frames go to AcknowledgeReceived with their rejoined body. Every other
                    // type, Unknown included, goes to MessageReceived.
                    if (decoder.LatestMessage.Type == HemisphereMessage.MessageType.ACK)
                    {
                        AcknowledgeReceived(new ManagerCommandResponse(true, "ACK"), new Messages.Acknowledge(decoder.LatestMessage).Original);
                    }
                    else
                    {
                        MessageReceived(decoder.LatestMessage);
                    }
                }
            }
        }
    }
}
