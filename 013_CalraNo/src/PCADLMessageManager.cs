/*
 * Runs the device's command mode over an IO client. Incoming bytes go through a PCADLDecoder:
 * complete reply frames are acknowledged to the base class with their identifier, and every other
 * byte is raised as received data. CommandMode enters command mode when it is constructed, sends
 * messages synchronously while it lives, and may save and reset when disposed. Each send first
 * tells the decoder how long a reply frame to wait for.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IO.Exceptions;
using CalraNo.Messages;

namespace CalraNo
{
    public class PCADLMessageManager : IO.MessageManagerBase<byte[], byte[], byte>
    {
        const int _defaultTimeout = 1100;

        private PCADLDecoder decoder = new PCADLDecoder();
        public PCADLMessageManager(IO.IClient client) : base(client)
        {
        }

        public CommandMode ToCommandMode()
        {
            return new CommandMode(this);
        }

        protected override void ParseData(ReadOnlySpan<byte> bytes)
        {
            foreach (var b in bytes)
            {
                var msg = decoder.Add(b);
                if (msg != null)
                {
                    // Slices out the payload between the identifier at msg[1] and the trailing
                    // checksum.
                    AcknowledgeReceived(msg.AsSpan<byte>().Slice(2, msg.Length - 3).ToArray(), msg[1]);
                }

            }

            // Leftover bytes are delivered once per call, after every frame in this chunk has been
            // acknowledged.
            if(decoder.HasData)
            {
                MessageReceived(decoder.GetDataBuffer());
            }

            
        }

        private Task<byte[]> Send(byte[] message, byte responseID, int responseCount, CancellationToken cancellation)
        {
            // This is set before sending so the decoder is already collecting frames when the
            // reply arrives.
            decoder.Expect(responseCount);
            return base.Send(message, cancellation, responseID);
        }

        private Task<byte[]> Send(byte[] message, byte responseID, int responseCount, TimeSpan timeout, int attempts = 1)
        {
            // Hands the base class a delegate that does one send for a given cancellation token,
            // along with the timeout and the attempt count.
            return base.Send(cancellationToken => Send(message, responseID, responseCount, cancellationToken), timeout, attempts);
        }


        public class CommandMode:IDisposable
        {
            private PCADLMessageManager manager;

            public bool DoReset { get; set; } = true;
            public bool DoSave { get; set; } = false;
            public ResetMessage.ControlValue ResetType { get; set; } = ResetMessage.ControlValue.WARM;

            public CommandMode(PCADLMessageManager manager)
            {
                this.manager = manager;

                // Makes up to four tries. Each sends the entry sequence with a 110 ms timeout,
                // then a firmware query with 500 ms. A successful query proves command mode and
                // returns; otherwise it waits 110 ms and tries again, throwing after the fourth
                // failure.
                for(int i =0; i<4; i++)
                {
                    Send<CommandModeMessage>(new CommandModeMessage(), 110);
                    try
                    {
                        if (Send<GetFirmwareMessage>(new GetFirmwareMessage(), 500).Response.success)
                        {
                            return;
                        }
                    }
                    catch (Exception)
                    {

                    }

                    Thread.Sleep(TimeSpan.FromMilliseconds(110));
                }

                throw new SendMessageException("Could not enter Command Mode");
            }

            public Msg Send<Msg>(Msg message, int timeoutMS = _defaultTimeout) where Msg : IPCADLMessage
            {
                try
                {
                    // Blocks on the reply. Any timeout or send error is swallowed and leaves the
                    // message's Response as it was, so failures only show in Response.success.
                    message.SetResponse(manager.Send(
                     message.Message,
                     message.ResponseIdentifier,
                     message.NoOfResponseBytes,
                     TimeSpan.FromMilliseconds(timeoutMS)).Result);
                }
                catch(Exception)
                {

                }

                return message;
            }

            public void Dispose()
            {
                // Saving runs before the reset, with a 4000 ms timeout, and its result is not
                // checked.
                if (DoSave)
                {
                    Send<ProgramMessage>(new ProgramMessage(),4000);
                }
                
                if (DoReset)
                {
                    // Uses ResetType, which is WARM unless changed; a failed reset throws out of
                    // Dispose.
                    var reset = Send<ResetMessage>(new ResetMessage(ResetType));
                    if (!reset.Response.success)
                    {
                        throw new SendMessageException("Send message to PCADL was end with unexpected response!");
                    }
                    
                }
            }
        }
    }
}
