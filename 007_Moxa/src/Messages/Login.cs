using IO;
using System;
using System.Collections.Generic;

namespace Moxa.Messages
{
    /// <summary>
    /// Sends the login, waits for the password prompt, then sends the password and waits for the
    /// main menu. It is not sent back to the menu, since a failed login has no menu to return to.
    /// </summary>
    public class Login: MoxaMessageBase
    {
        public Login(string login, string password)
        {
            this.Messages = new List<MessageStruct>()
            {
                new MessageStruct(){Message = login, ExpectedPattern = ExpectedPatternTypes.PasswordPattern},
                new MessageStruct(){Message = password, ExpectedPattern = ExpectedPatternTypes.MainMenuPattern}
            };
            this.BackToMainMenu = false;

        }
        protected override ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // Verified is set by the first step (the password prompt arrived); the main menu after
            // the password is the response, and a refused password leaves it empty.
            if (!Verified || response.IsEmpty)
                return new ManagerCommandResponse(false, "The MOXA not operate correctly.");
            return new ManagerCommandResponse(true, "");
        }

        public override bool VerifyResponse(ReadOnlySpan<byte> response)
        {
            return response != null;
        }
    }
}
