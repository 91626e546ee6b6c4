/*
 * Pairs a UHF channel number with its frequency and reports ModelId.UHFChannel. It derives from
 * EventArgs, so an instance can be passed as event data.
 */
using System;

namespace Models
{
    public class UHFChannel : EventArgs, IModel, IEquatable<UHFChannel>
    {
        public ModelId Id => ModelId.UHFChannel;

        public int Channel { get; set; }

        public int Frequency { get; set; }

        public UHFChannel()
        {
            Channel = 0;
            Frequency = 0;
        }
        public UHFChannel(int channel, int frequency)
        {
            Channel = channel;
            Frequency = frequency;
        }

        /// <summary>
        /// Both fields must match, and frequency is checked first.
        /// </summary>
        public bool Equals(UHFChannel other)
        {
            if (Frequency.Equals(other.Frequency))
            {
                if (Channel.Equals(other.Channel))
                {
                    return true;
                }
            }
            return false;

        }
    }
}
