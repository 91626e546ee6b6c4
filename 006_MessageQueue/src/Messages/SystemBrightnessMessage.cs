/*
 * Holds a brightness Level with a command string and a command list that start empty. SetMessage
 * copies only Level from an ASCII-decoded JSON payload.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{

    public class SystemBrightnessMessage : IMessage
    {

        public MessageType Type => MessageType.SystemBrightness;

        public uint Level { get; set; }
        public string Command { get; set; }

        public List<string> Commands { get; set; }


        public SystemBrightnessMessage()
        {
            Command = string.Empty;
            Commands = new List<string>();
        }

        public void SetMessage(MessageType type, byte[] message)
        {
            // Deserialising builds a whole new instance through the parameterless constructor, but
            // only Level is copied back into this one.
            var value = JsonSerializer.Deserialize<SystemBrightnessMessage>(Encoding.ASCII.GetString(message));
            Level = value.Level;
        }
    }
}
