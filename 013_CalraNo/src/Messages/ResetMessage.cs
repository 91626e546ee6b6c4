/*
 * Sends a reset of the chosen type, with the enum value as the single payload byte, and maps the
 * one-byte status reply to a result.
 */
using System;
using System.ComponentModel;

namespace CalraNo.Messages
{
    public class ResetMessage : PCADLMessageBase
    {
        public ResetMessage(ControlValue _controlValue):base(Command.Reset, 1, new byte[] { (byte)_controlValue })
        {
        }

        public enum ControlValue
        {
            [Description("cold reset")]
            COLD = 0x00,
            [Description("warm reset")]
            WARM = 0x01,
            [Description("hard reset")]
            HARD = 0x02
        };

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // When this result is a failure, CommandMode.Dispose throws.
            return response[0] switch
            {
                0x00 => new IO.ManagerCommandResponse(true, ""),
                0x01 => new IO.ManagerCommandResponse(false, "Invalid Reset Type"),
                _ => new IO.ManagerCommandResponse(false, "Unknown Error occurred"),
            };
        }
    }
}
