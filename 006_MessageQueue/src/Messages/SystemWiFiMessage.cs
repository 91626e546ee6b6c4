/*
 * Holds WiFi settings (an enabled flag, an SSID and a password) with a command string and a
 * command list that start empty. SetMessage overwrites the three settings from an ASCII-decoded
 * JSON payload.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{

    public class SystemWiFiMessage : IMessage
    {
        public MessageType Type => MessageType.SystemWiFi;
        public bool Enabled { get; set; }
        public string Ssid { get; set; }
        public string Password { get; set; }

        public string Command { get; set; }

        public List<string> Commands { get; set; }


        public SystemWiFiMessage()
        {
            Command = string.Empty;
            Commands = new List<string>();
        }

        public void SetMessage(byte[] message)
        {
            // ASCII decoding turns any non-ASCII byte in the SSID or password into '?'. A property
            // missing from the JSON overwrites the current value with null or false.
            var value = JsonSerializer.Deserialize<SystemWiFiMessage>(Encoding.ASCII.GetString(message));
            Enabled = value.Enabled;
            Ssid = value.Ssid;
            Password = value.Password;
        }
    }
}
