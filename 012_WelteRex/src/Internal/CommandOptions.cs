/*
 * Carries a command type, and two options are equal exactly when their types match.
 */
using System;

namespace WelteRex.Internal
{
    public struct CommandOptions : IEquatable<CommandOptions>
    {
        public CommandType type;

        public bool Equals(CommandOptions options)
        {
            return type == options.type;
        }
    }
}
