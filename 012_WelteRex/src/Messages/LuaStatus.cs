/*
 * Decodes a Lua script status message: an executor ID, the command string, read with size argument
 * 256, and the execution state.
 */
using System;

namespace WelteRex.Messages
{
    public class LuaStatus
    {
        public uint executorID;
        public string command;
        public State state;

        public LuaStatus(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.LuaStatus)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            executorID = message.getULong();
            command = message.getDynamicString(256);
            state = message.getEnum<State>();
        }

        /// <summary>
        /// States 3 and 4 separate an error in the script from an error in the executor.
        /// </summary>
        public enum State
        {
            NotStarted = 0,
            Executing = 1,
            Completed = 2,
            ScriptError = 3,
            ExecutorError = 4
        }
    }
}
