/*
 * Ends the console session with a single "q" step that waits for text containing "disconnect".
 */
using System;
using System.Collections.Generic;
using IO;
using Models;

namespace Moxa.Messages
{

    public class Quit : MoxaMessageBase
    {
        public Quit()
        {
            this.Messages = new List<MessageStruct>()
            {
                new MessageStruct(){Message = "q", ExpectedPattern = ExpectedPatternTypes.QuitPattern},
            };
            // With this false, Send returns right after the "q" step instead of steering back to
            // the main menu.
            this.BackToMainMenu = false;
        }

        public override bool VerifyResponse(ReadOnlySpan<byte> response)
        {
            return true;
        }

        protected override ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Success depends on Verified, which only SetVerified can set.
            if (!Verified)
                return new ManagerCommandResponse(false, "");
            return new ManagerCommandResponse(true, "");
        }
    }
}
