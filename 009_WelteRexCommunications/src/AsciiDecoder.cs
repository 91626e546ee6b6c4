/*
 * Recognizes ASCII command replies in a byte stream, one byte at a time: '<', then 'O' leading
 * into an OK sequence, or 'E' leading into an error prefix, free error text and a line end. Decode
 * returns true on the byte that completes a reply, and LastMessage then holds the whole reply. The
 * next Decode call clears it and starts searching again. Any byte that breaks the expected
 * sequence discards what was collected.
 */
using System.Text;

namespace WelteRexCommunications
{
    public class AsciiDecoder
    {
        private enum InternalState
        {
            Searching,
            Sync,
            InOK,
            InErrorStart,
            InErrorBody,
            Complete
        }

        private readonly bool _hasPort;
        private InternalState _state;
        /// <summary>
        /// With a port name, the constructor appends "[port]" here and to the error end, so a reply
        /// must carry that suffix: for port "A", OK completes only after "&lt;OK\r\n[A]".
        /// </summary>
        private readonly string _okSequence = "<OK\r\n";
        private readonly string _errorSequenceStart = "<ERROR:";
        private readonly string _errorSequenceEnd = "\r\n";
        private string _decoded = string.Empty;

        public AsciiDecoder(string port)
        {
            _hasPort = port != null && port.Length > 0;
            if (_hasPort)
            {
                _okSequence += "[" + port + "]";
                _errorSequenceEnd += "[" + port + "]";
            }
        }

        public bool Decode(byte data)
        {
            // A completed reply stays readable through LastMessage only until the following byte
            // arrives.
            if (_state == InternalState.Complete)
            {
                Reset();
            }

            switch (_state)
            {
                case InternalState.Searching:
                    // Bytes other than '<' are dropped without being stored.
                    if (data == 60) // '<'
                        Add(data, InternalState.Sync);
                    break;
                case InternalState.Sync:
                    switch (data)
                    {
                        case 79: // 'O'
                            Add(data, InternalState.InOK);
                            return _state == InternalState.Complete;
                        case 69: // 'E'
                            Add(data, InternalState.InErrorStart);
                            return _state == InternalState.Complete;
                        // An unexpected second byte abandons the reply, and that byte is not
                        // checked again as a new '<'.
                        default:
                            Reset();
                            return _state == InternalState.Complete;
                    }
                case InternalState.InOK:
                    Add(data);
                    // The collected text must stay a prefix of the OK sequence. It completes when
                    // the lengths match, for example on the fifth byte of "<OK\r\n" when there is
                    // no port.
                    if (!_okSequence.StartsWith(_decoded))
                        Reset();
                    else if (_okSequence.Length == _decoded.Length)
                        _state = InternalState.Complete;
                    return _state == InternalState.Complete;
                case InternalState.InErrorStart:
                    Add(data);
                    if (!_errorSequenceStart.StartsWith(_decoded))
                        Reset();
                    else if (_errorSequenceStart.Length == _decoded.Length)
                        _state = InternalState.InErrorBody;
                    return _state == InternalState.Complete;
                case InternalState.InErrorBody:
                    Add(data);
                    // Without a port, an LF either completes "\r\n" or resets. With a port the end
                    // is "\r\n[port]", so the first LF is let through and only a second LF resets.
                    if (_decoded.EndsWith(_errorSequenceEnd))
                        _state = InternalState.Complete;
                    else if (!_hasPort && data == 10 || _hasPort && data == 10 && _decoded.IndexOf('\n') != _decoded.Length - 1)
                        Reset();
                    return _state == InternalState.Complete;
            }

            return _state == InternalState.Complete;
        }

        public void Reset()
        {
            _state = InternalState.Searching;
            _decoded = "";
        }

        private void Add(byte data) => _decoded += Encoding.ASCII.GetString(new byte[] { data });

        private void Add(byte data, InternalState newState)
        {
            Add(data);
            _state = newState;
        }

        public string LastMessage() => _decoded;
    }
}
