/*
 * Builds binary command frames. Typed values are appended to a body buffer in call order through a
 * fluent chain, and Generate wraps that body in a 28-byte header and a trailing CRC32. Multi-byte
 * values are written with BitConverter, so they follow the machine's byte order. The static Log
 * helpers build the body of a log request with message ID 1 and return the finished frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelteRexCommunications
{
    /// <summary>
    /// Data structure to serialize user commands into WelteRex binary messages
    /// </summary>
    public class BinaryCommand
    {
        private readonly ushort _messageID;
        /// <summary>
        /// Body bytes in the order the Add calls were made. Generate copies them and does not clear
        /// the list, so repeated calls give the same frame.
        /// </summary>
        private readonly List<byte> _body = new List<byte>();

        const byte _crcLength = 4;
        const byte _headerLength = 28;

        public BinaryCommand(ushort messageID)
        {
            _messageID = messageID;
        }

        /// <summary>
        /// Writes the value as a four-byte int, the width every enum field in the body takes.
        /// </summary>
        public BinaryCommand AddEnum(int toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand AddEnum(Enum toAdd)
        {
            return AddEnum(toAdd.GetHashCode());
        }

        public BinaryCommand AddDouble(double toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand AddFloat(float toAdd)
        {
            return Add(toAdd);
        }

        /// <summary>
        /// Writes four bytes, the size of int.
        /// </summary>
        public BinaryCommand AddLong(int toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand AddULong(uint toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand AddShort(short toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand AddUShort(ushort toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand AddChar(sbyte toAdd)
        {
            _body.Add((byte)toAdd);
            return this;
        }

        public BinaryCommand AddUChar(byte toAdd)
        {
            _body.Add(toAdd);
            return this;
        }

        /// <summary>
        /// Writes exactly length bytes: longer text is cut to that length and shorter text is
        /// followed by zero bytes, so "AB" with length 4 gives 41 42 00 00.
        /// </summary>
        public BinaryCommand AddFixedString(string toAdd, int length)
        {
            if (toAdd.Length > length)
                toAdd = toAdd.Substring(0, length);

            var convert = Encoding.ASCII.GetBytes(toAdd);
            _body.AddRange(convert);

            var remaining = length - toAdd.Length;
            for (int i = 0; i < remaining; i++)
                _body.Add(0x00);

            return this;
        }

        public byte[] Generate()
        {
            return Generate(_messageID, _body);
        }

        private BinaryCommand Add<T>(T toAdd)
        {
            // The dynamic cast picks the BitConverter.GetBytes overload for the runtime type, so a
            // double adds 8 bytes and a ushort adds 2.
            _body.AddRange(BitConverter.GetBytes((dynamic)toAdd));
            return this;
        }

        public static byte[] Generate(ushort messageID, ICollection<byte> body)
        {
            // Frame size is the 28 header bytes, plus the body, plus 4 CRC bytes; an empty body
            // gives 32 bytes.
            var length = _headerLength + _crcLength + body.Count;
            var binaryMessage = new byte[length];

            // Frame Header
            binaryMessage[0] = 0xAA;
            binaryMessage[1] = 0x44;
            binaryMessage[2] = 0x12;
            // NBFDecoder and NBFMessage read this byte to find where the header ends and the body
            // starts.
            binaryMessage[3] = _headerLength;

            var idBytes = BitConverter.GetBytes(messageID);
            // The message ID fills bytes 4 and 5.
            idBytes.CopyTo(binaryMessage, 4);
            binaryMessage[6] = 0;
            binaryMessage[7] = 0xC0;

            // The body length is stored in bytes 8 and 9 as a ushort, where NBFDecoder reads it
            // back.
            var bodyLength = BitConverter.GetBytes((ushort)body.Count);
            bodyLength.CopyTo(binaryMessage, 8);

            binaryMessage[10] = 0x00;
            binaryMessage[11] = 0x00;
            binaryMessage[12] = 0x00;
            binaryMessage[13] = 0xFF;
            binaryMessage[14] = 0x00;
            binaryMessage[15] = 0x00;
            binaryMessage[16] = 0x00;
            binaryMessage[17] = 0x00;
            binaryMessage[18] = 0x00;
            binaryMessage[19] = 0x00;
            binaryMessage[20] = 0x00;
            binaryMessage[21] = 0x00;
            binaryMessage[22] = 0x00;
            binaryMessage[23] = 0x00;
            binaryMessage[24] = 0x00;
            binaryMessage[25] = 0x00;
            binaryMessage[26] = 0x00;
            binaryMessage[27] = 0x00;

            body.CopyTo(binaryMessage, 28);

            // The CRC covers every byte except the last four, which are the bytes it is then
            // written into.
            var crc = WelteRexCRC.CalculateBlockCRC32(new ReadOnlySpan<byte>(binaryMessage, 0, binaryMessage.Length - 4));
            var crcBytes = BitConverter.GetBytes(crc);
            crcBytes.CopyTo(new Span<byte>(binaryMessage, binaryMessage.Length - 4, 4));

            return binaryMessage;
        }

        public static byte[] Log(MessageID message, MessageType type, PortType port = PortType.THISPORT, LogTrigger trigger = LogTrigger.ONCE, bool hold = false)
        {
            // This overload carries no period, so it refuses ONTIME and sends both period and
            // offset as 0.
            if (trigger == LogTrigger.ONTIME)
                throw new ArgumentException("ONTIME logs must use the other overload");

            return Log(message, type, 0.0, port, trigger, 0.0, hold);
        }

        public static byte[] Log(MessageID message, MessageType type, double period, PortType port = PortType.THISPORT, LogTrigger trigger = LogTrigger.ONTIME, double offset = 0.0, bool hold = false)
        {
            const ushort BINARY_LOG_MESSAGE_ID = 1;

            int mask = 0;
            // The message type goes into bit 5 and above of the mask byte; a type value of 1 gives
            // 0x20.
            mask |= ((int)type << 5);

            // Body layout: port 4 bytes, message 2, mask 1, status 1, trigger 4, period 8, offset
            // 8, hold 4. That is 32 bytes in all, which gives a 64-byte frame.
            return new BinaryCommand(BINARY_LOG_MESSAGE_ID)
                .AddEnum(port)
                .AddUShort((ushort)message)
                .AddChar((sbyte)mask)
                .AddChar(0) // status
                .AddEnum(trigger)
                .AddDouble(period)
                .AddDouble(offset)
                .AddEnum(hold ? 1 : 0)
                .Generate();
        }
    }
}
