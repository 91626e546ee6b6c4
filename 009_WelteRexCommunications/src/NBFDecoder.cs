/*
 * Finds binary frames in a byte stream, one byte at a time. It first collects a header that starts
 * with one of two three-byte sync patterns, then reads the header length from byte 3 and the body
 * length from bytes 8 and 9. After that it collects the body and 4 CRC bytes. A frame that passes
 * the CRC check becomes LatestMessage, and Process returns CompleteMessage for that byte. Any
 * mismatch drops the collected bytes and returns to searching.
 */
using System;
using System.Collections.Generic;

namespace WelteRexCommunications
{
	internal class NBFDecoder
    {
        private static readonly byte[] _syncSequence = new byte[] { 0xAA, 0x44, 0x12 };
        private static readonly byte[] _syncEncSeq = new byte[] { 0xAA, 0x45, 0x12 };
        /// <summary>
        /// A header length below this is rejected as noise.
        /// </summary>
        private const int _minHeaderLength = 28;

        internal enum Status
        {
            Searching,
            InHeader,
            InBody,
            CompleteMessage
        }

        private readonly List<byte> _buffer = new List<byte>();
        /// <summary>
        /// Stays zero until byte 3 is read; while it is zero the header cannot count as complete.
        /// </summary>
        private int _headerLength = 0;
        private int _messageLength = 0;
        private Status _currentStatus = Status.Searching;

        public NBFMessage LatestMessage { get; private set; }

        public Status Process(byte data)
        {
            switch (_currentStatus)
            {
                case Status.Searching:
                case Status.InHeader:
                    _currentStatus = AddHeaderByte(data);
                    break;
                case Status.InBody:
                    _currentStatus = AddBodyByte(data);
                    break;
            }

            if (_currentStatus == Status.Searching)
            {
                // Reset also clears LatestMessage, so a finished frame is lost as soon as a later
                // byte fails to match a sync pattern.
                Reset();
                // A byte that broke a sync sequence may start the next one.
                if (data == _syncSequence[0])
                    _currentStatus = AddHeaderByte(data);
            }

            // Only the buffer is cleared here, so LatestMessage stays readable after a complete
            // frame.
            if (_currentStatus == Status.CompleteMessage) {
                _currentStatus = Status.Searching;
                _buffer.Clear();
                return Status.CompleteMessage;
            }
            else
            {
                return _currentStatus;
            }
        }

        private Status AddHeaderByte(byte data)
        {
            // Each of the first three bytes may match either pattern at its position, and each
            // position is checked on its own.
            if (_buffer.Count < _syncSequence.Length && data != _syncSequence[_buffer.Count] && data != _syncEncSeq[_buffer.Count])
                return Status.Searching;

            _buffer.Add(data);

            // The fourth byte is the header length; a value of 28 means the header ends once 28
            // bytes are stored.
            if (_buffer.Count == 4)
            {
                _headerLength = data;
                if (_headerLength < _minHeaderLength)
                    return Status.Searching;
                if (_headerLength > _buffer.Capacity)
                    _buffer.Capacity = _headerLength;
            }
            
            if (_headerLength == 0 || _buffer.Count < _headerLength)
                return Status.InHeader;

            var lengthBytes = new byte[2] { _buffer[8], _buffer[9] };
            var length = BitConverter.ToUInt16(lengthBytes); // Message Length
            // A body length of zero is treated as no frame at all.
            if (length == 0)
                return Status.Searching;

            // A header of 28 and a body of 32 give 64 bytes to collect.
            _messageLength = _headerLength + length + 4; // Header + DataLength + CRC
            if (_messageLength > _buffer.Capacity)
                _buffer.Capacity = _messageLength;

            return Status.InBody;
        }

        private Status AddBodyByte(byte data)
        {
            _buffer.Add(data);
            if (_buffer.Count != _messageLength)
                return Status.InBody;

            // The frame is kept only if the CRC over the whole frame, including the stored CRC,
            // comes out zero; otherwise its bytes are discarded.
            var crcExpected = WelteRexCRC.CalculateBlockCRC32(_buffer.ToArray());

            if (crcExpected != 0)
                return Status.Searching;

            // The message gets its own array, because the buffer is cleared right after this byte.
            LatestMessage = new NBFMessage(_buffer.ToArray());
            return Status.CompleteMessage;
        }

        public void Reset()
        {
            _currentStatus = Status.Searching;
            _buffer.Clear();
            LatestMessage = null;
            _headerLength = 0;
            _messageLength = 0;
        }
    }
}
