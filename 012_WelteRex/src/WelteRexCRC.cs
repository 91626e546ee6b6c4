using System;

namespace WelteRex
{
    /// <summary>
    /// CRC-32 of the binary frames: reflected polynomial 0xEDB88320, start 0 and no final xor, so
    /// the CRC over a whole frame including its own CRC is 0.
    /// </summary>
    public static class WelteRexCRC
    {
        public static uint CalculateBlockCRC32(ReadOnlySpan<byte> data)
        {
            uint crc = 0;
            foreach (var b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return crc;
        }
    }
}
