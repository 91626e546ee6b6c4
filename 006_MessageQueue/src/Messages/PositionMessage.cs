/*
 * Carries base-position flags for mode, latitude, longitude and height, plus one command string
 * and a list of commands, under a type the caller picks. It starts empty; SetType sets Type, and
 * SetMessage fills every other field from ASCII JSON, so the two calls are independent.
 */
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class PositionMessage : IMessage
    {
        public MessageType Type { get; set; }
        public bool BaseMode { get; set; }
        public bool BaseLatitude { get; set; }
        public bool BaseLongitude { get; set; }
        public bool BaseHeight { get; set; }
        public string Command { get; set; }

        public System.Collections.Generic.List<String> Commands { get; set; }

        public PositionMessage() 
        {       
        }

        public void SetType(MessageType type)
        {
            Type = type;
        }
        /// <summary>
        /// Returns the stored Type without reading the bytes; as an overload taking a byte[], it
        /// does not replace object.GetType().
        /// </summary>
        public MessageType GetType(byte[] message)
        {
            return Type;
        }

        /// <summary>
        /// Copies the decoded fields; Type stays as SetType decided it.
        /// </summary>
        public void SetMessage(byte[] message)
        {
            var positionMessage = JsonSerializer.Deserialize<PositionMessage>
               (Encoding.ASCII.GetString(message));
            BaseMode = positionMessage.BaseMode;
            BaseLatitude = positionMessage.BaseLatitude;
            BaseLongitude = positionMessage.BaseLongitude;
            BaseHeight = positionMessage.BaseHeight;
            Command = positionMessage.Command;
            Commands = positionMessage.Commands;

        }
    }
}
