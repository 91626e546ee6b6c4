/*
 * Decodes a calibration status message: an offset type, three axis offsets, three matching
 * uncertainties, a source status and a calibration count, all read in a fixed order.
 */
using System;
using Models;

namespace WelteRex.Messages
{
    public class INSCalStatus
    {
        public readonly OFFSETTYPE OffsetType;
        public readonly float XAxisOffset;
        public readonly float YAxisOffset;
        public readonly float ZAxisOffset;
        public readonly float XUncertainty;
        public readonly float YUncertainty;
        public readonly float ZUncertainty;
        public readonly SOURCESTATUS SourceStatus;
        public readonly ulong CalibrationCount;

        public INSCalStatus(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.INSCalStatus)
            {
                // The parameter-name argument here is the message's own string form.
                throw new ArgumentException("Incorrect MessageID of NBF Message", message.ToString());
            }

            OffsetType = message.getEnum<OFFSETTYPE>();
            // The six floats come as X, Y, Z offsets and then X, Y, Z uncertainties, so each
            // offset is not followed by its own uncertainty.
            XAxisOffset = message.getFloat();
            YAxisOffset = message.getFloat();
            ZAxisOffset = message.getFloat();
            XUncertainty = message.getFloat();
            YUncertainty = message.getFloat();
            ZUncertainty = message.getFloat();
            SourceStatus = message.getEnum<SOURCESTATUS>();
            CalibrationCount = message.getULong();
        }
    }
}
