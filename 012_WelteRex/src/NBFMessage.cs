/*
 * Wraps one complete binary frame and reads typed fields from it through a single moving cursor.
 * The constructor decodes the fixed header fields in order, starting after the sync bytes. It then
 * rewinds the cursor to the body start taken from the header-length byte. Every get method reads
 * at the cursor and advances it by the field width, so callers must read body fields in wire
 * order. restartRead lets a message be parsed again from its first body field.
 */
using System;
using System.Text;

namespace WelteRex {
    public class NBFMessage 
    {
        private readonly byte[] data;
        private int readPos;
        /// <summary>
        /// Offset of the first body byte, equal to the header length stored at byte 3.
        /// </summary>
        private readonly int bodyStartPos;
        public readonly MessageID messageID;
        public readonly bool fromSecondary;
        public readonly bool isResponse;
        public readonly int sequence;
        public readonly int idleTime;
        public readonly TimeStatus timeStatus;
        public readonly int week;
        public readonly int milliseconds;
        public readonly uint receiverStatus;        
        public readonly int msgLength;

        public NBFMessage(byte[] messageBytes) {
            data = messageBytes;

            readPos = 3; //start after sync

            bodyStartPos = getUChar(); //write down the body start pos

            messageID = (MessageID)getUShort();
                        
            // Bit 0 marks the secondary source and bit 7 marks a response; the other bits are
            // ignored.
            byte attributes = getUChar();
            fromSecondary = (attributes & 0b00000001) == 0b00000001;
            isResponse = (attributes & 0b10000000) == 0b10000000;

            skip(1); //skip unknown attributes field   

            msgLength = getUShort();
            sequence = getUShort();
            idleTime = getUChar();
            timeStatus = (TimeStatus)getUChar();
            week = getUShort();
            milliseconds = getLong();
            receiverStatus = getULong();
            restartRead();        
        }

        public void restartRead() {
            readPos = bodyStartPos;
        }

        /// <summary>
        /// Counts the body bytes after the cursor, excluding the 4-byte CRC; it becomes negative
        /// once the cursor has passed the body.
        /// </summary>
        public int RemainingBodyLength
        {
            get
            {
                return data.Length - readPos - 4;
            }
        }

        public ReadOnlySpan<byte> FullMessage
        {
            get
            {
                return new ReadOnlySpan<byte>(data);
            }
        }
        #region Reading
        public byte getUChar() {
            byte value = data[readPos];
            readPos++;
            return value;
        }

        public sbyte getChar() {
            sbyte value = (sbyte)(data[readPos]);
            readPos++;
            return value;
        }

        public short getShort() {            
            short value = BitConverter.ToInt16(data, readPos);
            readPos += 2;
            return value;
        }

        public ushort getUShort() {            
            ushort value = BitConverter.ToUInt16(data, readPos);
            readPos += 2;
            return value;
        }

        /// <summary>
        /// Boxes the int and unboxes it as T. This succeeds only when T is int or an enum with an
        /// int underlying type; any other T throws InvalidCastException.
        /// </summary>
        public T getEnum<T>()
        {
            return (T)(object)getEnum();
        }

        public int getEnum()
        {
            return getLong();
        }

        public int getLong()
        {
            int value = BitConverter.ToInt32(data, readPos);
            readPos += 4;
            return value;
        }

        public uint getULong()
        {
            uint value = BitConverter.ToUInt32(data, readPos);
            readPos += 4;
            return value;
        }

        public double getDouble()
        {            
            double value = BitConverter.ToDouble(data, readPos);
            readPos += 8;
            return value;
        }

        public float getFloat()
        {                   
            float value = BitConverter.ToSingle(data, readPos);
            readPos += 4;
            return value;
        }

        /// <summary>
        /// Consumes exactly len bytes whatever their content, and with stripNull only trailing NULs
        /// are removed.
        /// </summary>
        public String getString(int len, bool stripNull = true) {
            String value = Encoding.ASCII.GetString(data, readPos, len);
            readPos += len;
            if (!stripNull) {
                return value;
            } else {
                return value.TrimEnd('\0');
            }
        }
        
        /// <summary>
        /// Reads up to the first NUL within maxLen bytes, then consumes that text plus its NUL
        /// rounded up to a multiple of 4: five characters and a NUL take 6 bytes, padded to 8. With
        /// no NUL in range, the text is maxLen characters long.
        /// </summary>
        public String getDynamicString(int maxLen)
        {
            int stringWithPadding = 0;
            int stringSize = 0;
            for (int i = 0; i < maxLen; i++)
            {
                stringWithPadding++;
                if (data[readPos + i] == 0)
                    break;
                stringSize++;
            }
            int rem = stringWithPadding % 4;
            if (rem > 0)
                stringWithPadding += 4 - rem;

            string value = Encoding.ASCII.GetString(data, readPos, stringSize);
            readPos += stringWithPadding;
            return value;
        }

        public void skip(int len) {
            readPos += len;
        }

        #endregion
    }
}
