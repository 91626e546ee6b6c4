/*
 * Receives bytes as a span, which cannot be stored, so handlers copy what they keep.
 */
using System;
namespace IO
{
    public delegate void OnDataDelegate(ReadOnlySpan<byte> data);
}
