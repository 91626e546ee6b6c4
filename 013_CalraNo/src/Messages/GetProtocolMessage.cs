/*
 * Reads the active protocol as one byte cast to PCADLProtocol. The cast does not check the value,
 * so an unlisted code is kept as an unnamed enum value and still reports success.
 */
using System;

namespace CalraNo.Messages
{
    public class GetProtocolMessage : PCADLMessageBase
    {
        public GetProtocolMessage():base(Command.GetProtocol, 1)
        {
        }

        public PCADLProtocol Protocol { get; private set; }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            Protocol = (PCADLProtocol)response[0];
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
