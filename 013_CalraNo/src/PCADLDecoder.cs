/*
 * Splits a received byte stream into framed command replies and plain data. A caller sets the
 * expected frame length with Expect. While that length is zero, every byte is plain data;
 * otherwise a 0x01 byte starts a frame, which collects bytes until it reaches that length. A
 * complete frame whose last byte matches the checksum of the rest is returned and ends the wait,
 * while a bad frame is pushed into the data buffer up to the next 0x01. Plain data builds up until
 * GetDataBuffer drains it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalraNo
{
    public class PCADLDecoder
    {
        private List<Byte> cmdBuffer =   new List<byte>();
        private List<Byte> dataBuffer = new List<byte>();

        /// <summary>
        /// This is the full frame length, counting the leading 0x01 and the trailing checksum.
        /// </summary>
        private int numExpecting = 0;

        public byte[] Add(byte b)
        {
            if (numExpecting == 0)
            {
                dataBuffer.Add(b);
                return null;
            }
            else
            {
                if (cmdBuffer.Count == 0)
                {
                    if (b == 0x01)
                    {
                        cmdBuffer.Add(b);
                    }
                    else
                    {
                        dataBuffer.Add(b);
                    }
                }
                else
                {
                    cmdBuffer.Add(b);
                }
            }


            if (numExpecting == cmdBuffer.Count)
            {
                var bytes = cmdBuffer.ToArray();
                // The checksum covers every byte except the last. For a nine-byte firmware reply,
                // that is the 0x01, the identifier and the six payload bytes.
                if (PCADLMessageBase.GenerateChecksum(bytes.AsSpan<byte>().Slice(0,bytes.Length - 1).ToArray()) == bytes.Last())
                {
                    // Resetting to zero makes later bytes plain data until the next Expect call.
                    numExpecting = 0;
                    cmdBuffer.Clear();
                    return bytes;
                }
                else
                {
                    // On a mismatch, the leading 0x01 is moved to data and collecting restarts at
                    // the next 0x01 among the held bytes, if there is one, so a frame that begins
                    // in the middle of the buffer is kept.
                    dataBuffer.Add(cmdBuffer[0]);
                    cmdBuffer.RemoveAt(0);

                    var startCmdMarkerIndex = cmdBuffer.FindIndex((f) => f == 0x01);
                    if (startCmdMarkerIndex == -1)
                    {
                        dataBuffer.AddRange(cmdBuffer);
                        cmdBuffer.Clear();
                    }
                    else
                    {
                        dataBuffer.AddRange(cmdBuffer.GetRange(0, startCmdMarkerIndex));
                        cmdBuffer.RemoveRange(0, startCmdMarkerIndex);
                    }
                }
                
            }

            return null;
        }

        public void Expect(int count) => numExpecting = count;
        public bool HasData => dataBuffer.Count > 0;
        

        public byte[] GetDataBuffer()
        {
            var data = dataBuffer.ToArray();
            dataBuffer.Clear();
            return data;
        }
    }
}
