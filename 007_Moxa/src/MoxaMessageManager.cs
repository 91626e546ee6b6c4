/*
 * Connects the configuration session to the byte client: incoming chunks gather in a buffer until
 * a known prompt appears, and outgoing text is sent with the prompt code the base should wait for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IO;
using IO.Exceptions;
using Moxa.Messages;

namespace Moxa
{
    public partial class MoxaMessageManager : MessageManagerBase<byte[], byte[], byte>
    {
        private const int DefaultTimeout = 1000;
        private readonly string _login;
        private readonly string _password;
        private List<byte> _buffer;

        public MoxaMessageManager(IClient client, string moxaLogin, string moxaPassword) : base(client)
        {
            _login = moxaLogin;
            _password = moxaPassword;
            _buffer = new List<byte>();
        }

        public ConfigurationMode StartConfiguration()
        {
            return new ConfigurationMode(this);
        }

        protected override void ParseData(ReadOnlySpan<byte> data)
        {
            // Chunks of five bytes or fewer are dropped and never reach the buffer.
            if (data.Length > 5)
            {
                _buffer.AddRange(data.ToArray());
                var pattern = MoxaParser.IdentifyPattern(_buffer.ToArray());

                // Once the buffer shows a key, username or password prompt, all of it is
                // acknowledged with the first pattern IdentifyPattern finds, e.g. MainMenuPattern
                // for the main menu followed by "Key in your selection:".
                if (MoxaParser.IsKeysPattern(_buffer.ToArray()) || pattern == (byte)ExpectedPatternTypes.UserNamePattern || pattern == (byte)ExpectedPatternTypes.PasswordPattern)
                    if (pattern != (byte)ExpectedPatternTypes.UnexpectedPattern)
                    {
                        AcknowledgeReceived(_buffer.ToArray(), pattern);
                        _buffer.Clear();
                    }
            }
        }
        #region SendMessages
        private Task<byte[]> Send(byte[] message, ExpectedPatternTypes expectedResponse,
            CancellationToken cancellation)
        {
            return base.Send(message, cancellation, (byte)expectedResponse);
        }

        private Task<byte[]> Send(byte[] message, ExpectedPatternTypes expectedResponse, TimeSpan timeout, int attempts = 1)
        {
            // Wraps the token overload in a lambda so the base can supply the token; timeout and
            // attempts pass straight through.
            return base.Send(cancellationToken => Send(message, expectedResponse, cancellationToken), timeout, attempts);
        }
        #endregion
    }
}
