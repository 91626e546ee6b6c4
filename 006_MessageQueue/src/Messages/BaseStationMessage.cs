/*
 * Describes a base-station setting: Mode false without coordinates, or Mode true with latitude,
 * longitude and height. It can also be rebuilt from a JSON body.
 */
using RabbitMQ.Client;
using System;
using MessageQueue;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class BaseStationMessage : IMessage
    {
        public MessageType Type => MessageType.BaseStation;

        public bool Mode { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// The default has Mode false and zero coordinates.
        /// </summary>
        public BaseStationMessage()
        {
            Mode = false;
        }
        /// <summary>
        /// Copies all four settable properties from a parsed copy; Type is computed and is not read
        /// from the body.
        /// </summary>
        public BaseStationMessage(byte[] message)
        {
            BaseStationMessage temp = JsonSerializer.Deserialize<BaseStationMessage>(MessageQueue.TextEncoding.GetString(message));
            Mode = temp.Mode;
            Latitude = temp.Latitude;
            Longitude = temp.Longitude;
            Height = temp.Height;
        }

        public BaseStationMessage(double latitude, double longitude, double height)
        {
            Mode = true;
            Latitude = latitude;
            Longitude = longitude;
            Height = height;
        }
    }
}
