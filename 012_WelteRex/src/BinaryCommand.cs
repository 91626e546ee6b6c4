/*
 * Builds binary command frames. An instance appends fields to a body list in the order its fluent
 * methods are called, so the chain order is the wire order. The static Generate wraps any body in
 * a 28-byte header and a trailing 4-byte CRC32. Each typed method writes through BitConverter, so
 * multi-byte fields take the platform's byte order. Log and the AssignLBandBeam helpers chain
 * these methods into ready-made frames.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelteRex
{
    public class BinaryCommand
    {
        static readonly byte CRCLength = 4;
        static readonly byte HeaderLength = 28;

        readonly ushort messageID;
        List<byte> body = new List<byte>();

        public BinaryCommand(ushort messageID)
        {
            this.messageID = messageID;
        }

        public BinaryCommand Enum(int toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand Enum(System.Enum toAdd)
        {
            return Enum(toAdd.GetHashCode());
        }

        public BinaryCommand Double(double toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand Float(float toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand Long(int toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand ULong(uint toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand Short(short toAdd)
        {
            return Add(toAdd);
        }

        public BinaryCommand UShort(ushort toAdd)
        {
            return Add(toAdd);
        }

        /// <summary>
        /// Writes the raw two's-complement byte, so -1 goes out as 0xFF.
        /// </summary>
        public BinaryCommand Char(sbyte toAdd)
        {
            body.Add((byte)toAdd);
            return this;
        }

        public BinaryCommand UChar(byte toAdd)
        {
            body.Add(toAdd);
            return this;
        }

        /// <summary>
        /// Writes exactly length bytes: longer text is cut and shorter text is padded with zeros,
        /// so "User" at length 8 gives four letters and four zero bytes. toAdd must not be null.
        /// </summary>
        public BinaryCommand FixedString(string toAdd, int length)
        {
            if (toAdd.Length > length)
            {
                toAdd = toAdd.Substring(0, length);
            }

            var bytes = Encoding.ASCII.GetBytes(toAdd);
            body.AddRange(bytes);

            var len = length - toAdd.Length;
            for (int i = 0; i < len; i++)
            {
                body.Add(0);
            }
            return this;
        }

        public byte[] Generate()
        {
            return Generate(messageID, body);
        }

        /// <summary>
        /// The dynamic cast picks the BitConverter.GetBytes overload at run time from the
        /// argument's actual type, so the width follows it: 4 bytes for int or uint, 2 for short, 8
        /// for double.
        /// </summary>
        BinaryCommand Add<T>(T toAdd)
        {
            body.AddRange(BitConverter.GetBytes((dynamic)toAdd));
            return this;
        }

        public static byte[] Generate(ushort messageID, ICollection<byte> body)
        {
            // Frame size is header plus body plus CRC, so a 32-byte body gives 28 + 32 + 4 = 64
            // bytes.
            byte[] generated = new byte[body.Count + HeaderLength + CRCLength];

            //Sync
            generated[0] = 0xAA;
            generated[1] = 0x44;
            generated[2] = 0x12;

            //Header Length
            generated[3] = HeaderLength;

            //Message ID
            BitConverter.GetBytes(messageID).CopyTo(generated, 4);

            //Message Type, this script is for binary messages sent from port 1st Parser
            generated[6] = 0x00;
            generated[7] = 0xC0;

            //Length of message body...should be obvious
            BitConverter.GetBytes((ushort)body.Count).CopyTo(generated, 8);

            //Not used in my stuff.
            generated[10] = 0x00;
            generated[11] = 0x00;
            generated[12] = 0x00;
            generated[13] = 0xFF;

            generated[14] = 0x00;
            generated[15] = 0x00;
            generated[16] = 0x00;
            generated[17] = 0x00;
            generated[18] = 0x00;
            generated[19] = 0x00;
            generated[20] = 0x00;
            generated[21] = 0x00;
            generated[22] = 0x00;
            generated[23] = 0x00;
            generated[24] = 0x00;
            generated[25] = 0x00;
            generated[26] = 0x00;
            generated[27] = 0x00;

            //Message Body
            body.CopyTo(generated, HeaderLength);

            //CRC
            BitConverter.GetBytes(WelteRexCRC.CalculateBlockCRC32(new ReadOnlySpan<byte>(generated, 0, generated.Length - CRCLength))).AsSpan().CopyTo(new Span<byte>(generated, generated.Length - CRCLength, (int)CRCLength));

            // By here the last four bytes hold the CRC32 of all preceding bytes.
            return generated;
        }

        /// <summary>
        /// Overload for non-periodic logs. ONTIME is refused here because it needs a period, which
        /// the other overload takes, and period and offset go out as 0.
        /// </summary>
        public static byte[] Log(MessageID message, MessageType type, PortType port = PortType.THISPORT, LogTrigger trigger = LogTrigger.ONCE, bool hold = false)
        {
            if (trigger == LogTrigger.ONTIME)
            {
                throw new ArgumentException("ONTIME logs must use the other overload");
            }
            return Log(message, type, 0, port, trigger, 0, hold);
        }

        public static byte[] Log(MessageID message, MessageType type, double period, PortType port = PortType.THISPORT, LogTrigger trigger = LogTrigger.ONTIME, double offset = 0, bool hold = false)
        {
            var attributes = 0;

            // Only the message type is packed, into bits 5 and up of the attributes byte, so a
            // type value of 1 becomes 0x20.
            attributes |= ((int)type) << 5;          
                    
            // Message ID 1 with a 32-byte body: port 4, message 2, attributes 1, reserved 1,
            // trigger 4, period 8, offset 8 and hold 4 bytes, so each log frame is 64 bytes.
            return new BinaryCommand(1)
                .Enum(port)
                .UShort((ushort)message)
                .Char((sbyte)attributes) //attributes
                .Char(0) //reserved
                .Enum(trigger)
                .Double(period)
                .Double(offset)
                .Enum(hold ? 1 : 0)
                .Generate();
        }

        /// <summary>
        /// Uses option 0 with an empty name. The options 0, 1 and 2 used by these overloads match
        /// the Idle, Auto and Manual values that Messages.AssignLBandBeam decodes.
        /// </summary>
        public static byte[] AssignLBandBeamIdle()
        {
            return AssignLBandBeam(0, "", 0, 0, 6000);
        }

        public static byte[] AssignLBandBeam()
        {
            return AssignLBandBeam(1, "", 0, 0, 6000);
        }

        public static byte[] AssignLBandBeam(String name)
        {
            return AssignLBandBeam(2, name, 0, 0, 6000);
        }

        /// <summary>
        /// Uses the manual option with the preset name "User" and the caller's frequency, baud rate
        /// and Doppler window.
        /// </summary>
        public static byte[] AssignLBandBeam(uint Frequency, uint BaudRate = 1200, uint DopplerWindow = 6000)
        {
            return AssignLBandBeam(2, "User", Frequency, BaudRate, DopplerWindow);
        }

        /// <summary>
        /// The body is 24 bytes: a 4-byte option, the 8-byte name, then three 4-byte unsigned
        /// values.
        /// </summary>
        private static byte[] AssignLBandBeam(int option, String name, uint frequency, uint baudRate, uint dopplerWindow)
        {
            return new BinaryCommand(1733) // AssignLBandBeam
                    .Enum(option) //Option
                    .FixedString(name, 8)   //Preset Name
                    .ULong(frequency) //UserFrequency
                    .ULong(baudRate) //UserBaudRate
                    .ULong(dopplerWindow) //UserDopplerWindow
                    .Generate();
        }
    }
}
