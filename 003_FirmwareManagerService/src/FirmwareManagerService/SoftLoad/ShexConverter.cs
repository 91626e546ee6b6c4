/*
 * Turns S-record lines into SLOAD commands. ParseLine is fed one line at a time, and S3 data
 * records build up into a block of up to 4096 bytes at contiguous addresses. A block is emitted as
 * a command when the next record would not fit or does not follow on, or when an S5 or S7 record
 * ends the data. Each command is a 28-byte header, a 4-byte offset and a 4-byte length in
 * little-endian order, then the data, a CRC and CR LF. Block state lives in the converter's
 * fields, so one instance must see a file's lines in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FirmwareManagerService.SoftLoad
{
    public class ShexConverter
    {
        private const int MaxSoftloadDataPayload = 4096;
        private SloadHeader sloadHdr = new SloadHeader();
        /// <summary>
        /// Address of the first byte in the current block, written out as the command's Offset.
        /// </summary>
        private uint offsetAddr;

        /// <summary>
        /// Start address and length of the last S3 record, used to check that the next record
        /// follows on directly.
        /// </summary>
        private uint prevAddr;
        private int prevLineDataLength;

        private int numberDataBytes;

        private List<byte> sloadDataList = new List<byte>();

        public ShexConverter()
        {
            sloadHdr.Init();
            sloadDataList.Capacity = MaxSoftloadDataPayload;
        }

        /// <summary>
        /// Returns the record type digit, or -1 if the line does not start with S; slCmd is
        /// non-null only when a block was completed. The line must have at least two characters.
        /// </summary>
        public int ParseLine(string line, out SloadCommand slCmd)
        {
            slCmd = null;

            if (line[0] != 'S')
                return -1;

            switch (line[1])
            {
                case '0':
                    return 0;
                case '3':
                    ProcessS3(line, out slCmd);
                    return 3;
                case '5':
                    // Flushes any data still pending; if nothing is pending, no command is
                    // produced.
                    slCmd = numberDataBytes > 0 ? WriteSLOADDATA() : null;
                    return 5;
                case '7':
                    slCmd = numberDataBytes > 0 ? WriteSLOADDATA() : null;
                    return 7;
            }
            // Any other record gives its digit, e.g. S1 gives 1.
            return line[1] - '0';
        }

        private void ProcessS3(string line, out SloadCommand slCmd)
        {
            slCmd = null;
            // The count byte covers 4 address bytes, the data and 1 checksum byte, so 0x15 (21)
            // gives 16 data bytes, read as 32 hex digits that start after the 8 address digits.
            int lineDataLength = (Convert.ToInt32(line.Substring(2, 2), 16)) - 4 - 1;
            uint addr = Convert.ToUInt32(line.Substring(4, 8), 16);

            string dataRecord = line.Substring(12, lineDataLength << 1);

            // Flushes the current block first if the new data would push it past 4096 bytes, or if
            // addr is not prevAddr + prevLineDataLength (after 0x1000 with 16 bytes, only 0x1010
            // continues); a prevAddr of 0 means no record has been seen yet. The new record then
            // starts the next block.
            if (lineDataLength > (MaxSoftloadDataPayload - numberDataBytes) || (((long)addr - prevLineDataLength) != prevAddr && prevAddr != 0))
                slCmd = WriteSLOADDATA();

            if (numberDataBytes == 0)
                offsetAddr = addr;

            var data = StringToByteArray(dataRecord);
            sloadDataList.AddRange(data);
            numberDataBytes += lineDataLength;
            prevAddr = addr;
            prevLineDataLength = lineDataLength;
        }

        private byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Builds a command from the pending block and always resets the block, returning null if
        /// the byte count and the collected data disagree.
        /// </summary>
        private SloadCommand WriteSLOADDATA()
        {
            SloadCommand slCmd = new SloadCommand();

            // The message length is the data plus the 4-byte offset and 4-byte length fields; its
            // maximum is 4096 + 8, which fits in a ushort.
            sloadHdr.WriteMsgLength((ushort)(numberDataBytes + 8));

            // Every command shares this one SloadHeader, so Hdr shows the latest flush; the bytes
            // already copied into Command are not affected.
            slCmd.Hdr = sloadHdr;

            slCmd.Offset = offsetAddr;

            slCmd.Length = (uint)numberDataBytes;

            slCmd.Data = sloadDataList.ToArray();

            if (slCmd.Length == (ulong)slCmd.Data.Length)
            {
                slCmd.ConvertToByteArray();

                // The CRC is computed from the header-plus-message byte count and Command, then
                // stored low byte first at CrcIndex, just before CR LF.
                ulong ulCRC = CRC32.CalculateBlockCRC32((ulong)(slCmd.Hdr.HeaderLength + slCmd.Hdr.MsgLength), 0, slCmd.Command);

                for (int i = 0; i < 4; i++)
                {
                    slCmd.Command[slCmd.CrcIndex + i] = (byte)(ulCRC & 0xFF); ulCRC >>= 8;
                }
            }
            else
            {
                Console.WriteLine("writeSLOADDATA: mismatch of message length & data array length");
                slCmd = null;
            }
            numberDataBytes = 0;
            sloadDataList.Clear();
            return slCmd;
        }
    }

    public class SloadCommand
    {
        public SloadHeader Hdr { get; set; }
        public ulong Offset { get; set; }
        public ulong Length { get; set; }
        public byte[] Data { get; set; }

        public byte[] Command { get; set; }

        public int CrcIndex { get; set; }

        public void ConvertToByteArray()
        {
            // The layout is header, message, 4 CRC bytes and CR LF: with 16 data bytes, MsgLength
            // 24 gives 58 bytes in all, with the CRC at 52 to 55 and CR LF at 56 and 57.
            int totalLength = Hdr.HeaderLength + Hdr.MsgLength + 4 + 2; // For EOL

            CrcIndex = totalLength - 6;

            Command = new byte[totalLength];

            Array.Copy(Hdr.Header, Command, Hdr.HeaderLength);

            ulong offset = Offset;

            for (int i = 0; i < 4; i++)
            {
                Command[Hdr.HeaderLength + i] = (byte)(offset & 0xFF);
                offset >>= 8;
            }

            ulong length = Length;

            for (int i = 0; i < 4; i++)
            {
                Command[Hdr.HeaderLength + 4 + i] = (byte)(length & 0xFF);
                length >>= 8;
            }

            Array.Copy(Data, 0, Command, Hdr.HeaderLength + 8, Data.Length);
            Command[totalLength - 2] = 13;
            Command[totalLength - 1] = 10;
        }
    }

    public class SloadHeader
    {
        const int HDRLENGTH = 28;

        public byte[] Header { get; set; } = new byte[HDRLENGTH];

        public byte HeaderLength { get; set; } 
        public ushort MsgLength { get; set; }
        public void Init()
        {
            HeaderLength = HDRLENGTH;
            MsgLength = 0;
            Header[0] = 0xAA;
            Header[1] = 0x44;
            Header[2] = 0x12;
            Header[3] = HDRLENGTH;
            Header[4] = 0xC2;
            Header[5] = 0x04;
            Header[6] = 0x00;
            Header[7] = 0xC0;
            Header[8] = 00;
            Header[9] = 00;
            Header[10] = 00;
            Header[11] = 00;
            Header[12] = 00;
            Header[13] = 255;
            Header[14] = 00;
            Header[15] = 00;
            Header[16] = 00;
            Header[17] = 00;
            Header[18] = 00;
            Header[19] = 00;
            Header[20] = 00;
            Header[21] = 00;
            Header[22] = 00;
            Header[23] = 00;
            Header[24] = 00;
            Header[25] = 00;
            Header[26] = 00;
            Header[27] = 00;
        }

        /// <summary>
        /// Stores the length low byte first, in header bytes 8 and 9.
        /// </summary>
        public void WriteMsgLength(ushort len)
        {
            MsgLength = len;

            for (int i = 0; i < 2; i++)
            {
                Header[8 + i] = (byte)(len & 0xFF);
                len >>= 8;
            }
        }
    }

    public class SoftLoadProgress
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }

        public SoftLoadProgress(bool success, string log)
        {
            Success = success;
            Message = log;
        }

        public string GetProgress()
        {
            return (Success ? "Pass: " : "Fail: ") + " " + Message;
        }
    }
}
