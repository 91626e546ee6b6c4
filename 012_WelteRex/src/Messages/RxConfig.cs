using System;
using System.Collections.Generic;
using System.Linq;

namespace WelteRex.Messages {
    /// <summary>
    /// Holds the commands embedded in a receiver configuration message, each kept as its own raw
    /// byte range so it can be rebuilt as a standalone message.
    /// </summary>
    public class RxConfig {
        readonly List<Msg> Messages = new List<Msg>();

        public RxConfig(NBFMessage message) {
            message.restartRead();
            if(message.messageID != MessageID.RxConfig) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.FullMessage.ToString());
            }
            // Offset 28 is where the first embedded command's header starts; lastEnd marks the
            // first byte of the current slice and position the running one.
            int lastEnd = 28;
            int position = 28; //at 28 is the count of the starts and stops of the indivudal commands
            do {
                message.skip(4);
                var id = (MessageID)message.getUShort();
                position += 6;
                // An embedded RxConfig entry is a bare 28-byte header, 22 bytes after the 6 read so
                // far; it only advances the start of the next slice and is not stored.
                if(id == MessageID.RxConfig) {
                    message.skip(22);
                    position += 22;
                    lastEnd = position;
                }
                else {
                    message.skip(2);
                    // The value at this position gives the variable body length, so the command
                    // spans 18 more header bytes, the body and 8 trailing bytes (its CRC and 4
                    // more); the stored frame ends with its CRC.
                    var bodyLength = message.getUShort();
                    message.skip(18 + bodyLength + 8);
                    position += 4 + 18 + bodyLength + 8;
                    Messages.Add(new Msg {
                        Id = id,
                        Message = GetRange(message.FullMessage, lastEnd, lastEnd + 28 + bodyLength + 3)
                    });
                    lastEnd = position;
                }
            } while(message.RemainingBodyLength > 0);
        }

        /// <summary>
        /// Both ends are inclusive, so a range of 10 to 20 returns 11 bytes.
        /// </summary>
        private List<byte> GetRange(ReadOnlySpan<byte> msg, int start, int stop) {
            var ret = new List<byte>();
            for(int i = start; i <= stop; ++i) {
                ret.Add(msg[i]);
            }
            return ret;
        }

        /// <summary>
        /// Each call builds fresh message objects from the stored bytes; an id with no stored
        /// commands yields an empty list.
        /// </summary>
        public List<NBFMessage> GetMessages(MessageID id) {
            return Messages.Where(m => m.Id == id).Select(x => new NBFMessage(x.Message.ToArray())).ToList();
        }

        private struct Msg
        {
            public MessageID Id { get; set; }
            public List<byte> Message { get; set; }
        }
    }
}
