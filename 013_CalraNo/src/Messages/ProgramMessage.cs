/*
 * Sends the program command that CommandMode issues on dispose when DoSave is set. Only a 0x00
 * reply byte counts as success.
 */
using System;

namespace CalraNo.Messages
{
    public class ProgramMessage : PCADLMessageBase
    {
        public ProgramMessage():base(Command.Program, 1)
        {
        }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            if (response[0] == 0x00)
            {
                return new IO.ManagerCommandResponse(true, "");
            }
            else
            {
                return new IO.ManagerCommandResponse(false, "Unknown error occurred");
            }
        }
    }
}
