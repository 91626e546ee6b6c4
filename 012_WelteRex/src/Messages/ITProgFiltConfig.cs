/*
 * Holds a programmable filter configuration: frequency, filter ID, a switch status, filter mode,
 * cutoff frequency and notch width. There are two constructors: an empty one that leaves every
 * field at its default, and one that decodes the fields from a message in declaration order.
 */
using System;
using Models;

namespace WelteRex.Messages
{
    public class ITProgFiltConfig
    {
        public Models.InterferenceConfig.FrequencyTypes Frequency;
        public FILTERID FilterId;
        public SWITCHFILTER Status;
        public Models.FILTERMODE FilterMode;
        public float CutOffFreq;
        public float NotchWidth;

        /// <summary>
        /// Lets a caller build a configuration without a message; the fields are public and
        /// writable, so they can be set afterwards.
        /// </summary>
        public ITProgFiltConfig() { }

        public ITProgFiltConfig(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.ITProgFiltConfig)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.ToString());
            }

            Frequency = message.getEnum<Models.InterferenceConfig.FrequencyTypes>();
            FilterId = message.getEnum<FILTERID>();
            Status = message.getEnum<SWITCHFILTER>();
            FilterMode = message.getEnum<FILTERMODE>();
            CutOffFreq = message.getFloat();
            NotchWidth = message.getFloat();
        }
    }
}
