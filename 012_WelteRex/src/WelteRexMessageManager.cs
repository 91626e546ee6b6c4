/*
 * Routes incoming bytes from an IClient to two decoders and turns their results into command
 * acknowledgements or received messages for MessageManagerBase. Each byte goes first to the binary
 * frame decoder, and only bytes it reports as Searching reach the ASCII decoder, so text replies
 * are recognised only between binary frames. Every acknowledgement carries a CommandOptions with
 * the matching command type.
 */
using IO;
using WelteRex.Internal;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WelteRex
{
    public class WelteRexMessageManager : MessageManagerBase<NBFMessage, ManagerCommandResponse, CommandOptions>
    {
        readonly NBFDecoder decoder = new NBFDecoder();
        readonly ASCIIDecoder ascii;

        public WelteRexMessageManager(IClient client, string portName = null) : base(client)
        {
            ascii = new ASCIIDecoder(portName);
        }

        public Task<ManagerCommandResponse> Send(byte[] message, CancellationToken cancellation, CommandType type = CommandType.Binary)
        {
            return base.Send(message, cancellation, new CommandOptions() { type = type });
        }

        public Task<ManagerCommandResponse> Send(string message, CancellationToken cancellation, CommandType type = CommandType.ASCII)
        {
            // ASCII commands are trimmed and framed by CRLF on both sides, so "LOG X" is sent as
            // CRLF, LOG X, CRLF. Other types send the string's bytes unchanged.
            return Send(Encoding.ASCII.GetBytes(type == CommandType.ASCII ? "\r\n" + message.Trim() + "\r\n" : message), cancellation, type);
        }

        public Task<ManagerCommandResponse> Send(string message, TimeSpan timeout, int attempts = 1, CommandType type = CommandType.ASCII)
        {
            return base.Send((cancellationToken) => Send(message, cancellationToken, type), timeout, attempts);
        }

        public Task<ManagerCommandResponse> Send(byte[] message, TimeSpan timeout, int attempts = 1, CommandType type = CommandType.Binary)
        {
            return base.Send((cancellationToken) => Send(message, cancellationToken, type), timeout, attempts);
        }
        
        public async Task<bool> WaitForAlive(int delay = 500)
        {
            // Sends an empty SEND command, passing delay as the timeout and 300 as the attempt
            // count to the base retry, and returns the reply's success flag.
            var response = await Send("SEND \"\"", TimeSpan.FromMilliseconds(delay), 300, CommandType.ASCII);

            return response.success;
        }

        protected override void ParseData(ReadOnlySpan<byte> bytes)
        {            
            foreach (byte data in bytes)
            {
                var status = decoder.process(data);
                if (status == NBFDecoder.Status.Searching)
                {                    
                    var wasComplete = ascii.decode(data);

                    if (!wasComplete)
                        continue;
                    
                    var msg = ascii.lastMessage();

                    if (msg.StartsWith("<OK"))
                    {
                        AcknowledgeReceived(new ManagerCommandResponse(true, "OK\nMessage: " + msg), new CommandOptions() { type = CommandType.ASCII });
                    }
                    else if (msg.StartsWith("<ERROR:"))
                    {
                        var indexOfEndl = msg.IndexOfAny(new char[] { '\r', '\n' });
                        // Index 7 is the length of "<ERROR:", so "<ERROR:Bad\r\n" yields "Bad".
                        var errorMsg = msg.Substring(7, indexOfEndl - 7);

                        AcknowledgeReceived(new ManagerCommandResponse(false, errorMsg), new CommandOptions() { type = CommandType.ASCII });
                    }
                }
                else if (status == NBFDecoder.Status.CompleteMessage)
                {
                    var msg = decoder.latestMessage;

                    if (msg.isResponse)
                    {
                        // The cursor already sits at the body start, so the first 4 bytes are the
                        // response code, where 1 means success. The rest of the body before the
                        // CRC is the reply text.
                        int respCode = msg.getLong();
                        String respString = msg.getString(msg.RemainingBodyLength);
                        AcknowledgeReceived(new ManagerCommandResponse(respCode == 1, respString), new CommandOptions() { type = CommandType.Binary });
                    }
                    else
                    {
                        MessageReceived(decoder.latestMessage);
                    }
                }
            }            
        }
    }
}
