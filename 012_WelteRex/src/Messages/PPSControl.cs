/*
 * Decodes a pulse output control message: state, polarity, period and pulse width, with the width
 * converted as it is read.
 */
using System;

namespace WelteRex.Messages
{
    public class PPSControl
    {
        public State state;
        public Polarity polarity;
        public double period;
        public uint pulseWidth;

        public PPSControl(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.PPSControl)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            state = message.getEnum<State>();
            polarity = message.getEnum<Polarity>();
            period = message.getDouble();
            // Integer division drops the remainder. Example: 1500 becomes 1 and 999 becomes 0.
            pulseWidth = message.getULong() / 1000; // ns to usec conversion
        }

        public enum Polarity
        {
            Negative = 0,
            Positive = 1
        }

        /// <summary>
        /// Only Disabled is 0; the three other states are enabled variants.
        /// </summary>
        public enum State
        {
            Disabled = 0,
            Enabled = 1,
            EnabledFineTime = 2,
            EnabledMinuteAlign = 3
        }
    }
}
