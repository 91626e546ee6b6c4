/*
 * Leaves the console through the save prompt, answering "y" or "n"; the second step expects the
 * username prompt, and no return to the main menu follows.
 */
using IO;
using Models;
using System;
using System.Collections.Generic;

namespace Moxa.Messages
{
    public class Save: MoxaMessageBase
    {
        public Save(bool save)
        {
            this.Messages = new List<MessageStruct>()
            {
                new MessageStruct(){Message = "s", ExpectedPattern = ExpectedPatternTypes.SavePattern},
                new MessageStruct(){Message = save ? "y" : "n", ExpectedPattern = ExpectedPatternTypes.UserNamePattern}
            };
            this.BackToMainMenu = false;
        }

        public override bool VerifyResponse(ReadOnlySpan<byte> response)
        {
            return response != null;
        }

        protected override ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Verified reflects only the first step's reply; an empty final reply, which is what
            // the sender passes after an exception, counts as failure.
            if (!Verified || response.IsEmpty)
                return new ManagerCommandResponse(false, "Not correctly saved.");
            return new ManagerCommandResponse(true, "");
        }
    }
}
