/*
 * Byte transport contract: Send writes bytes out and OnData delivers received bytes.
 */
using System;

namespace IO
{
    public interface IClient
    {
        event OnDataDelegate OnData;

        void Send(ReadOnlySpan<byte> toSend);
    }
}
