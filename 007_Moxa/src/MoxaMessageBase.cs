/*
 * Holds the state shared by every console message: the step list, the verification flag and the
 * parsed response, with subclasses supplying VerifyResponse and ParseResponse.
 */
using System;
using System.Collections.Generic;
using IO;

namespace Moxa
{
    public abstract class MoxaMessageBase : IMoxaMessage
    {
        protected MoxaMessageBase()
        { }

        /// <summary>
        /// Fills Message and ExpectedResponse; the step classes here use the parameterless
        /// constructor and fill Messages instead.
        /// </summary>
        protected MoxaMessageBase(string message, ExpectedPatternTypes expectedResponse)
        {
            Message = message;
            ExpectedResponse = expectedResponse;
        }

        public string Message { get; protected set; }
        public ExpectedPatternTypes ExpectedResponse { get; }
        public List<MessageStruct> Messages { get; protected set; }
        /// <summary>
        /// Starts as a failure so that a message whose final step never runs still reports one.
        /// </summary>
        public ManagerCommandResponse Response { get; private set; } = new ManagerCommandResponse(false, "No response received");
        public bool Verified { get; private set; }

        public bool BackToMainMenu { get; protected set; } = true;

        public abstract bool VerifyResponse(ReadOnlySpan<byte> response);
        public void SetResponse(ReadOnlySpan<byte> response)
        {
            Response = ParseResponse(response);
        }
        public void SetVerified(ReadOnlySpan<byte> response)
        {
            Verified = VerifyResponse(response);
        }

        protected abstract ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response);

    }
}
