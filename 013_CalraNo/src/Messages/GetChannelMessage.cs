/*
 * Reads the current channel number as one raw byte.
 */
using System;

namespace CalraNo.Messages
{
    public class GetChannelMessage : PCADLMessageBase
    {
        public GetChannelMessage():base(Command.GetChannel, 1)
        {
        }

        public byte Channel { get; private set; }

        /// <summary>
        /// 0xFF is the reply for a channel that has not been programmed; every other value counts
        /// as programmed.
        /// </summary>
        public bool IsProgrammed => Channel != 0xFF;

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            Channel = response[0];
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
