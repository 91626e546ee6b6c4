/*
 * Holds an integer LAN Speed with a command string and a command list that start empty. SetMessage
 * copies only Speed from an ASCII-decoded JSON payload.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class SystemLanSpeedMessage : IMessage
    {
        public MessageType Type => MessageType.SystemLanSpeed;
        public int Speed { get; set; }

        public string Command { get; set; }

        public List<string> Commands { get; set; }


        public SystemLanSpeedMessage()
        {
            Command = string.Empty;
            Commands = new List<string>();
        }

        public void SetMessage(byte[] message)
        {
            // If the JSON has no Speed, the copied value is 0.
            var value = JsonSerializer.Deserialize<SystemLanSpeedMessage>(Encoding.ASCII.GetString(message));
            Speed = value.Speed;
        }
    }
}
