/*
 * Receives a byte span that cannot outlive the call, so copy it to keep it.
 */
using System;

namespace WelteRexCommunications
{
    public delegate void OnDataHandler(ReadOnlySpan<byte> data);
}
