/*
 * Describes a console exchange as a list of steps, each pairing text to send with the prompt
 * pattern expected back; the parser and manager pass these pattern codes around as bytes.
 */
using System;
using System.Collections.Generic;
using IO;
using Moxa.Messages;

namespace Moxa
{
    public struct MessageStruct
    {
        public string Message { get; set; }
        public ExpectedPatternTypes ExpectedPattern { get; set; }

        /// <summary>
        /// Two steps match only when both the text and the expected pattern are equal; the sender
        /// uses this to spot the final step of a message.
        /// </summary>
        public bool Equal(MessageStruct other)
        {
            return Message == other.Message && ExpectedPattern == other.ExpectedPattern;
        }
    }


    /// <summary>
    /// Every value fits in a byte, which the casts in the parser and manager rely on.
    /// </summary>
    public enum ExpectedPatternTypes : int
    {
        UserNamePattern = 0x01,
        PasswordPattern = 0x02,
        MainMenuPattern = 0x03,
        SerialSettingsPattern = 0x04,
        PortMenuPattern = 0x05,
        PortPattern = 0x06,
        BaudrateSettingsPattern = 0x07,
        DataBitsSettingsPattern = 0x08,
        StopBitsSettingsPattern = 0x09,
        ParitySettingsPattern = 0x10,
        ProtocolSettingsPattern = 0x11,
        SavePattern = 0x12,
        QuitPattern = 0x13,
        UnexpectedPattern = 0x99
    }

    /// <summary>
    /// A multi-step console exchange: every step in Messages but the last goes to SetVerified, and
    /// the last one goes to SetResponse.
    /// </summary>
    public interface IMoxaMessage
    {
        ExpectedPatternTypes ExpectedResponse { get; }
        List<MessageStruct> Messages { get; }
        ManagerCommandResponse Response { get; }
        bool Verified { get; }
        bool BackToMainMenu { get; }
        void SetResponse(ReadOnlySpan<byte> response);
        void SetVerified(ReadOnlySpan<byte> response);

    }

}
