/*
 * Decodes the list of active logs: a count, then one entry per log with port, message ID, a packed
 * format byte, trigger, period, offset and hold flag.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class LogList
    {
        public readonly List<Entry> entries;

        public LogList(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.LogList)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            var count = message.getULong();
            entries = new List<Entry>();
            for (uint i = 0; i < count; ++i)
            {
                Entry entry = new Entry();
                entry.port = message.getEnum<PortType>();
                entry.message = (MessageID)message.getUShort();
                // The byte is signed, so a value with bit 7 set is negative; masking with 3 after
                // the shift removes the sign-extended bits. Example: 0xA0 (−96) gives format 1 and
                // isResponse true.
                sbyte format = message.getChar();
                entry.format = (MessageType)((format >> 5) & 3);
                entry.isResponse = (format & 128) == 128;
                message.skip(1);
                entry.trigger = message.getEnum<LogTrigger>();
                entry.period = message.getDouble();
                entry.offset = message.getDouble();
                // Only an enum value of exactly 1 sets hold.
                entry.hold = message.getEnum() == 1;
                entries.Add(entry);
            }
        }

        public struct Entry
        {
            public PortType port;
            public MessageID message;
            public MessageType format;
            public bool isResponse;
            public LogTrigger trigger;
            public double period;
            public double offset;
            public bool hold;
        }
    }
}
