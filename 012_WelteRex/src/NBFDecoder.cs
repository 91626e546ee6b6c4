/*
 * Reassembles binary frames from a byte stream one byte at a time. process drives a state machine
 * that first matches the three sync bytes. It then collects the header, whose length is given by
 * its fourth byte, and finally the body and the 4-byte CRC before building an NBFMessage. A
 * mismatch, an empty body or a CRC failure resets the buffer, so the search starts again with the
 * next byte.
 */
using System;
using System.Collections.Generic;

namespace WelteRex
{
    class NBFDecoder
    {
        static readonly byte[] syncSequence = { 0xAA, 0x44, 0x12 };
        /// <summary>
        /// This alternate sync sequence is accepted at each of the first three positions alongside
        /// syncSequence.
        /// </summary>
        static readonly byte[] syncEncSeq = { 0xAA, 0x45, 0x12 };
        
        public enum Status
        {
            Searching,
            InHeader,
            InBody,
            CompleteMessage
        }

        public NBFMessage latestMessage { get; private set; } = null;

        List<byte> buffer = new List<byte>();        

        Status currentStatus = Status.Searching;
        int headerLength = 0;
        int messageLength = 0;

        public Status process(byte data)
        {
            switch(currentStatus)
            {
                case Status.Searching:
                case Status.InHeader:
                    currentStatus = addHeaderByte(data);
                    break;
                case Status.InBody:
                    currentStatus = addBodyByte(data);
                    break;
            }

            //if in searching, we have failed, look for next sync sequence
            if (currentStatus == Status.Searching)
                reset();

            // After a complete frame the buffer is cleared but latestMessage is kept. Any later
            // reset clears it, so callers must read it right after CompleteMessage is returned.
            if (currentStatus == Status.CompleteMessage)
            {
                currentStatus = Status.Searching;
                buffer.Clear();
                return Status.CompleteMessage;
            }

            return currentStatus;
        }

        Status addHeaderByte(byte data)
        {
            if (buffer.Count < syncSequence.Length && data != syncSequence[buffer.Count] && data != syncEncSeq[buffer.Count])
                return Status.Searching;

            //write non-searching bytes into the buffer
            buffer.Add(data);

            if (buffer.Count == 4)
            {
                //headers are 28 bytes
                headerLength = data;
                if (headerLength > buffer.Capacity)
                    buffer.Capacity = headerLength;
            }

            // Until the fourth byte arrives headerLength is 0, so bytes keep accumulating as
            // header.
            if (headerLength == 0 || buffer.Count < headerLength)
                return Status.InHeader;

            ushort msgLength = BitConverter.ToUInt16(buffer.ToArray(), 8);

            //header is complete...check message length
            if (msgLength == 0)
                return Status.Searching;

            // A 28-byte header with a 32-byte body gives a total frame length of 28 + 32 + 4 = 64
            // bytes.
            messageLength = headerLength + msgLength + 4; //length of message + 4 for crc

            if (messageLength > buffer.Capacity)
                buffer.Capacity = messageLength;

            return Status.InBody;
        }

        Status addBodyByte(byte data)
        {
            buffer.Add(data);

            //wait till full message gets read in
            if (buffer.Count != messageLength)
                return Status.InBody;

            // The CRC runs over the whole frame including its trailer, and the frame is accepted
            // only when the result is 0.
            var bytes = buffer.ToArray();

            //crc at the end    
            if (WelteRexCRC.CalculateBlockCRC32(bytes) != 0)
                return Status.Searching;

            latestMessage = new NBFMessage(bytes);
                                              
            return Status.CompleteMessage;
        }

        public void reset()
        {
            currentStatus = Status.Searching;
            buffer.Clear();
            latestMessage = null;
            headerLength = 0;
            messageLength = 0;
        }
    }
}
