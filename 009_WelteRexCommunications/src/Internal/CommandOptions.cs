/*
 * Per-command settings; equality compares only Type, whose default is Binary.
 */
using System;

namespace WelteRexCommunications.Internal
{
    public struct CommandOptions : IEquatable<CommandOptions>
    {
        public MessageType Type;

        public readonly bool Equals(CommandOptions options) => Type == options.Type;
    }
}
