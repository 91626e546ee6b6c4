using System;
using System.Text;

namespace WelteRex
{
    /// <summary>
    /// Matches ASCII replies one byte at a time. Only "&lt;OK" and "&lt;ERROR:" lines are
    /// recognised, and decode returns true once per complete reply.
    /// </summary>
    public class ASCIIDecoder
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

        private InternalState state;
        private string decoded = "";

        readonly bool hasPort;
        readonly string okSequence;
        readonly string errorSequenceStart;
        readonly string errorSequenceEnd;

        public ASCIIDecoder(string portName)
        {
            // With a port name, the bracketed port tag must follow the CRLF, so a reply completes
            // only after the tag, e.g. "<OK\r\n[port]".
            okSequence = "<OK\r\n";
            errorSequenceStart = "<ERROR:";
            errorSequenceEnd = "\r\n";

            //if there is a port name execute the following
            hasPort = portName != null && portName.Length > 0;
            if (hasPort)
            {
                okSequence += "[" + portName + "]";
                errorSequenceEnd += "[" + portName + "]";
            }
        }

        public bool decode(byte data)
        {
            // Reset happens on the next byte rather than at completion, so lastMessage() still
            // returns the finished reply right after decode returns true.
            if (state == InternalState.Complete)
            {
                reset();
            }

            switch (state)
            {
                case InternalState.Searching:
                    // Sync with < character
                    if (data == 60)
                    {
                        add(data, InternalState.Sync);
                    }
                    break;
                case InternalState.Sync:
                    if (data == 79) // O (Okay)
                    {
                        add(data, InternalState.InOK);
                    }
                    else if (data == 69) // E (Error)
                    {
                        add(data, InternalState.InErrorStart);
                    }
                    else
                    {
                        // The rejected byte is dropped, not re-examined as a possible new '<'.
                        reset();
                    }
                    break;
                case InternalState.InOK:
                    add(data);
                    // Check if sequence still matching
                    if (!okSequence.StartsWith(decoded))
                    {
                        reset();
                    }
                    // Check if complete
                    else if (okSequence.Length == decoded.Length)
                    {
                        state = InternalState.Complete;
                    }
                    break;
                case InternalState.InErrorStart:
                    add(data);
                    // Check if sequence still matching
                    if (!errorSequenceStart.StartsWith(decoded))
                    {
                        reset();
                    }
                    // Check if complete
                    else if (errorSequenceStart.Length == decoded.Length)
                    {
                        state = InternalState.InErrorBody;
                    }
                    break;
                // Once in the error body, any bytes are accepted until the end sequence or an
                // aborting newline.
                case InternalState.InErrorBody:
                    add(data);
                    // Check if sequence still matching
                    // Special condition where the \n alone triggers the end
                    if (decoded.EndsWith(errorSequenceEnd))
                    {
                        state = InternalState.Complete;
                    }
                    else if (!hasPort && data == '\n' || (hasPort && data == '\n' && decoded.IndexOf('\n') != decoded.Length - 1))
                    {
                        reset();
                    }
                    break;
            }

            return state == InternalState.Complete;
        }

        /// <summary>
        /// Resets the parser to continue searching for messages
        /// </summary>
        public void reset()
        {
            state = InternalState.Searching;
            decoded = "";
        }

        #region Helper Private functions

        /// <summary>
        /// Adds the current byte to the string and converts it into a represenation.
        /// </summary>
        /// <param name="data">Byte Data to add.</param>
        private void add(byte data)
        {
            // Encoding.ASCII turns bytes above 0x7F into '?', so such bytes can break a prefix
            // match.
            decoded += Encoding.ASCII.GetString(new byte[] { data });
        }

        /// <summary>
        /// Adds the current byte to the string and converts it into a represenation and 
        /// changes the current state.
        /// </summary>
        /// <param name="data">Byte Data to add.</param>
        /// <param name="newState">The state to change to.</param>
        private void add(byte data, InternalState newState)
        {
            add(data);
            state = newState;
        }

        #endregion

        /// <summary>
        /// Gets the decoded data as a string.
        /// </summary>
        /// <returns>The last message as a string.</returns>
        public string lastMessage()
        {
            return decoded;
        }
    }
}
