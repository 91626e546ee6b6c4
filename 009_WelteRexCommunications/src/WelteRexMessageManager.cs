/*
 * Drives a WelteRex connection on top of the generic command queue. Incoming bytes go through a
 * binary frame decoder and, while no frame is being read, through an ASCII reply decoder as well.
 * Binary response frames and ASCII OK or ERROR replies complete the pending command through
 * AcknowledgeReceived; all other binary frames are raised as OnMessage events. The Send overloads
 * wrap strings in CRLF as ASCII or pass bytes through unchanged, and the timeout overloads retry
 * with a fresh timeout on each attempt.
 */
using WelteRexCommunications.Internal;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WelteRexCommunications
{
    /// <summary>
    /// Handles sending and receiving messages over a WelteRex connection
    /// </summary>
    public class WelteRexMessageManager : MessageManagerBase<NBFMessage, ResponseType, CommandOptions>
    {
        private readonly AsciiDecoder _ascii;
        private readonly NBFDecoder _decoder = new NBFDecoder();

        public WelteRexMessageManager(IClient client, string portName = null) : base(client) {
            // Uses the port name, so ASCII replies are recognized only when they end with that
            // port's suffix.
            _ascii = new AsciiDecoder(portName);
        }

        /// <summary>
        /// Send a raw message to the connection.
        /// </summary>
        /// <param name="message">
        /// For Binary messages, does not check CRC, pad it yourself already
        /// For ASCII messages, we pad it on both ends with CRLF
        /// </param>
        /// <param name="cancellation">Cancel sending if status is uncertain</param>
        /// <returns>Response that we got. Check response.Success for if it worked</returns>
        public Task<ResponseType> Send(byte[] message, CancellationToken cancellation, MessageType type = MessageType.Binary)
        {
            // The ident carries only the message type; replies are acknowledged with a
            // CommandOptions of the matching type.
            return Send(message, cancellation, new CommandOptions() { Type = type });
        }

        public Task<ResponseType> Send(string message, CancellationToken cancellation, MessageType type = MessageType.ASCII)
        {
            // ASCII text is trimmed and framed with CRLF on both sides, so " LOG X " becomes
            // "\r\nLOG X\r\n"; other types are sent as plain ASCII bytes.
            return Send(Encoding.ASCII.GetBytes(type == MessageType.ASCII ? "\r\n" + message.Trim() + "\r\n" : message), cancellation, type);
        }

        public Task<ResponseType> Send(string message, TimeSpan timeout, int attempts = 1, MessageType type = MessageType.ASCII) {
            // Each attempt gets a new token that cancels after the timeout. With attempts below 1
            // the base class retries without limit, and after the last failure it throws rather
            // than returning.
            return Send((cancellationToken) => { return Send(message, cancellationToken, type); }, timeout, attempts);
        }

        public Task<ResponseType> Send(byte[] message, TimeSpan timeout, int attempts = 1, MessageType type = MessageType.Binary) {
            return Send((cancellationToken) => { return Send(message, cancellationToken, type); }, timeout, attempts);
        }

        public async Task<bool> WaitForAlive(int delay = 500) {
            // Polls with an empty SEND up to 300 times, each waiting delay milliseconds, which is
            // about 150 seconds at the default. An ERROR reply returns false, while no reply at
            // all ends in the base class's exception.
            var response = await Send("SEND \"\"", TimeSpan.FromMilliseconds(delay), 300, MessageType.ASCII);
            return response.Success;
        }

        protected override void ParseData(ReadOnlySpan<byte> bytes)
        {
            foreach (var b in bytes) {
                // Every byte goes to the binary decoder first; the ASCII decoder only gets bytes
                // for which the binary decoder reports Searching.
                switch (_decoder.Process(b)) {
                    // Only look for Ascii responses if we ain't reading anything else
                    case NBFDecoder.Status.Searching:
                        if (_ascii.Decode(b)) {
                            var response = _ascii.LastMessage();
                            if (response.StartsWith("<OK")) {
                                // The response text holds the whole chunk passed to ParseData, not
                                // just the decoded reply.
                                AcknowledgeReceived(new ResponseType(true, "OK\nMessage: " + Encoding.ASCII.GetString(bytes)), new CommandOptions() { Type = MessageType.ASCII });
                            } else if (response.StartsWith("<ERROR:")) {
                                int startIdx = 7;
                                int endIdx = response.IndexOfAny(new[] { '\r', '\n' });
                                // Takes the text after the 7-character "<ERROR:" prefix up to the
                                // first CR or LF, so "<ERROR:Invalid\r\n" yields "Invalid".
                                string rest = response[startIdx..endIdx];
                                AcknowledgeReceived(new ResponseType(false, rest), new CommandOptions() { Type = MessageType.ASCII });
                            }
                        }
                        break;
                    case NBFDecoder.Status.CompleteMessage:
                        var message = _decoder.LatestMessage;
                        if (message.IsResponse) {
                            // A response body starts with a four-byte status, where 1 means
                            // success; the rest of the body before the CRC is read as text.
                            var status = message.GetLong();
                            var text = message.GetString(message.RemainingBodyLength);
                            AcknowledgeReceived(new ResponseType(status == 1, text), new CommandOptions() { Type = MessageType.Binary });
                            // Responses complete the waiting command and are not raised as
                            // OnMessage events.
                            continue;
                        }
                        MessageReceived(message);
                        break;
                }
            }
        }
    }

    #region ResponseType
    /// <summary>
    /// Immutable result of a command: the Success flag plus the reply text or error text.
    /// </summary>
    public readonly struct ResponseType
    {
        public readonly bool Success;
        public readonly string Response;

        public ResponseType(bool success, string response)
        {
            Success = success;
            Response = response;
        }
    }
    #endregion
}
