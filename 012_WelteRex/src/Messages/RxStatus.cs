/*
 * Decodes a receiver-status NBF message into an error word, a count, and that many groups of four
 * words (status, priority mask, event set mask, event clear mask), kept in arrival order.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages {
    public class RxStatus {
        public uint Error;
        public List<RxStatuses> RxStatuses;
        public bool ResetLoopDetect;
        public RxStatus(NBFMessage message) {
            message.restartRead();
            if(message.messageID != MessageID.RxStatus) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.FullMessage.ToString());
            }
            Error = message.getULong();
            uint count = message.getULong();
            RxStatuses = new List<RxStatuses>();
            for(uint i = 0; i < count; ++i) {
                var stat = new RxStatuses {
                    Status = message.getULong(),
                    PriorityMask = message.getULong(),
                    EventSetMask = message.getULong(),
                    EventClearMask = message.getULong()
                };
                RxStatuses.Add(stat);
            }
            // ResetLoopDetect is set only when exactly five groups arrive, and it takes the top
            // bit (0x80000000) of the fourth group's Status. With any other count it stays false.
            if(count.Equals(5)) {
                ResetLoopDetect = (RxStatuses[3].Status & 2147483648u) == 0x80000000;
            }
        }
    }

    public struct RxStatuses
    {
        public uint Status { get; set; }
        public uint PriorityMask { get; set; }
        public uint EventSetMask { get; set; }
        public uint EventClearMask { get; set; }
    }
}
