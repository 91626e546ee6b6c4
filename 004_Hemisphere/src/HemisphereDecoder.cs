/*
 * Reassembles framed messages from a byte stream, one byte per call. Process sends each byte to
 * header matching until all the fixed sync bytes are seen, then to body collection until the
 * buffer ends with the end bytes, and then builds a HemisphereMessage from the frame. The state
 * lives in currentStatus and buffer and persists between calls, so a frame may arrive over many
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hemisphere
{
    public class HemisphereDecoder
    {
        private Status currentStatus;
        public HemisphereMessage LatestMessage { get; private set; }

        public enum Status
        {
            Searching,
            InHeader,
            InBody,
            CompleteMessage,
        }

        /// <summary>
        /// Returns CompleteMessage exactly once per frame; LatestMessage then holds it until the
        /// next frame completes.
        /// </summary>
        public Status Process(byte data)
        {
            // Any byte outside 32–126, other than 13 and 10, drops the partial frame and returns
            // Searching.
            if ((data < 32 || data > 126) && data != 13 && data != 10)
            {
                Reset();
                return currentStatus;
            }

            switch(currentStatus)
            {
                case Status.Searching:
                case Status.InHeader:
                    currentStatus = AddHeaderByte(data);
                    break;
                case Status.InBody:
                    currentStatus = AddBodyByte(data);
                    break;
            }

            // On a header mismatch the collected bytes are dropped, and the mismatching byte is
            // not checked again as a first sync byte.
            if (currentStatus == Status.Searching)
            {
                Reset();
            }

            if (currentStatus == Status.CompleteMessage)
            {
                // The message receives the whole frame, including the sync and end bytes.
                LatestMessage = new HemisphereMessage(buffer.ToArray());
                currentStatus = Status.Searching;
                buffer.Clear();
                return Status.CompleteMessage;
            }

            return currentStatus;
        }

        public void Reset()
        {
            currentStatus = Status.Searching;
            buffer.Clear();
        }

        private Status AddHeaderByte(byte data)
        {
            // buffer.Count is the index of the next expected sync byte, and it stays in range
            // because reaching syncSequence.Count switches to InBody.
            if (syncSequence[buffer.Count] == data)
            {
                buffer.Add(data);

                if (buffer.Count == syncSequence.Count)
                {
                    return Status.InBody;
                }

                return Status.InHeader;
            }

            return Status.Searching;
        }

        private Status AddBodyByte(byte data)
        {
            buffer.Add(data);

            // The end check waits for at least 8 bytes (6 sync plus 2 end), so sync bytes are
            // never taken as the end.
            if (buffer.Count < syncSequence.Count + endSequence.Count)
            {
                return Status.InBody;
            }

            if (endSequence.SequenceEqual(buffer.GetRange(buffer.Count - endSequence.Count, endSequence.Count)))
            {
                return Status.CompleteMessage;
            }

            return Status.InBody;
        }

        private List<byte> buffer = new List<byte>();
        private static readonly IReadOnlyList<byte> syncSequence = new byte[] { 36, 80, 67, 83, 73, 44 };
        private static readonly IReadOnlyList<byte> endSequence = new byte[] { 13, 10 };
    }
}
