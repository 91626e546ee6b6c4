/*
 * Reads a received binary frame. The constructor parses the fixed header fields from byte 3
 * onward, then moves a shared read cursor to the body start given by the header length byte. The
 * Get methods read body values in order, and each one advances the cursor by its size, using
 * BitConverter in machine byte order. Skip and RestartRead move the cursor directly. Reading past
 * the end of the array throws from the array access or from BitConverter.
 */
using System;
using System.Text;

namespace WelteRexCommunications
{
	public class NBFMessage
    {
        public readonly MessageID MessageID;
        public readonly bool FromSecondary;      // client or server generated the message
        public readonly bool IsResponse;        // 0 for command, 1 for response
        public readonly int Sequence;
        public readonly int IdleTime;           // percentage of idle time since last log
        public readonly TimeStatus TimeStatus;
        public readonly int Week;
        public readonly int Milliseconds;
        public readonly UInt32 ReceiverStatus;
        public readonly int Length;

        private readonly byte[] _data;
        private readonly int _startPosition;
        private int _position;
        
        public NBFMessage(byte[] messageBytes)
        {
            _data = messageBytes;
            // Bytes 0 to 2 hold the sync pattern, so reading starts at the header length byte.
            _position = 3;

            // The header length is also the offset where the body starts, so RestartRead lands on
            // the first body byte, for example 28.
            _startPosition = GetUChar();
            MessageID = (MessageID)GetUShort();
            byte mTypeValue = GetUChar();
            // Bit 0 of byte 6 sets FromSecondary and bit 7 sets IsResponse; a value of 0x81 sets
            // both.
            FromSecondary = (mTypeValue & 0b00000001) == 1; //Bit 0: Origin
            IsResponse = (mTypeValue & 0b10000000) == 0b10000000; //Bit 7 - 6: Response
            Skip(1); // Padding
            // The fields that follow sit at bytes 8, 10, 12, 13, 14, 16 and 20. Bytes 24 up to the
            // header length are not read.
            Length = GetUShort();
            Sequence = GetUShort();
            IdleTime = GetUChar();
            TimeStatus = (TimeStatus)GetUChar();
            Week = GetUShort();
            Milliseconds = GetLong();
            ReceiverStatus = GetULong();

            // Without this call the cursor would stay after byte 23 instead of at the body.
            RestartRead();
        }

        public void RestartRead()
        {
            _position = _startPosition;
        }

        /// <summary>
        /// Counts the bytes between the cursor and the four CRC bytes: a 64-byte frame with the
        /// cursor at 28 gives 32.
        /// </summary>
        public int RemainingBodyLength => _data.Length - _position - 4; // 4 CRC Length

        public ReadOnlySpan<byte> FullMessage => new ReadOnlySpan<byte>(_data);

        public byte GetUChar()
        {
            byte value = _data[_position];
            _position++;
            return value;
        }

        public sbyte GetChar()
        {
            sbyte value = (sbyte)_data[_position];
            _position++;
            return value;
        }

        public Int16 GetShort()
        {
            Int16 value = BitConverter.ToInt16(_data, _position);
            _position = _position + 2;
            return value;
        }

        public UInt16 GetUShort()
        {
            UInt16 value = BitConverter.ToUInt16(_data, _position);
            _position = _position + 2;
            return value;
        }

        /// <summary>
        /// Reads a four-byte int and unboxes it as T, which succeeds only for int or an enum whose
        /// underlying type is int.
        /// </summary>
        public T GetEnum<T>()
        {
            return (T)(object)GetEnum();
        }

        public int GetEnum()
        {
            return GetLong();
        }

        public Int32 GetLong()
        {
            Int32 value = BitConverter.ToInt32(_data, _position);
            _position = _position + 4;
            return value;
        }

        public UInt32 GetULong()
        {
            UInt32 value = BitConverter.ToUInt32(_data, _position);
            _position = _position + 4;
            return value;
        }

        public double GetDouble()
        {
            double value = BitConverter.ToDouble(_data, _position);
            _position = _position + 8;
            return value;
        }

        public float GetFloat()
        {
            float value = BitConverter.ToSingle(_data, _position);
            _position = _position + 4;
            return value;
        }

        /// <summary>
        /// Always consumes len bytes; stripNull removes only trailing NUL padding, not NULs inside
        /// the text.
        /// </summary>
        public string GetString(int len, bool stripNull = true)
        {
            string value = Encoding.ASCII.GetString(_data, _position, len);
            _position = _position + len;
            return stripNull ? value.TrimEnd('\0') : value;
        }

        /// <summary>
        /// Reads text up to the first NUL within maxLen bytes, then moves past the NUL and rounds
        /// the bytes consumed up to a multiple of 4. So "ABC\0" uses 4 bytes and "ABCD\0" uses 8.
        /// If there is no NUL within maxLen, all maxLen bytes are text and the count is still
        /// rounded up.
        /// </summary>
        public string GetDynamicString(int maxLen)
        {
            int nullCharIndex = 0, realLen = 0;
            for (int idx = 0; idx < maxLen; idx++)
            {
                nullCharIndex++;
                if (_data[_position + idx] == 0x00) //find end of string
                {
                    break;
                }
                else
                {
                    realLen++;
                }

            }

            //pad the consumed length to a multiple of 4 bytes
            int reminderHalfWord = nullCharIndex % 4;
            if (reminderHalfWord > 0)
            {
                nullCharIndex = nullCharIndex + (4 - reminderHalfWord);
            }

            string value = Encoding.ASCII.GetString(_data, _position, realLen);
            _position += nullCharIndex;
            return value;
        }

        /// <summary>
        /// Moves the cursor without any bounds check, so a later read fails if it has passed the
        /// end.
        /// </summary>
        public void Skip(int len)
        {
            _position = _position + len;
        }

    }
}
