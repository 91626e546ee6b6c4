/*
 * Byte transport contract: incoming bytes raise OnData, and Send writes outgoing bytes.
 */
using System;

namespace WelteRexCommunications
{
    public interface IClient
    {
        public event OnDataHandler OnData;

        public void Send(ReadOnlySpan<byte> toSend);
    }
}
