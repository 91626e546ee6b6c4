/*
 * Sets NMEA output on a Port: a list of sentence strings and an integer Rate, built directly or
 * decoded from JSON.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;

namespace MessageQueue.Messages
{
    public struct NmeaMessage : IMessage
    {

        public MessageType Type => MessageType.Nmea;

        public Port Port { get; set; }
        public List<string> NmeaSentences { get; set; }
        public int Rate { get; set; }

        public NmeaMessage(byte[] message)
        {
            var nmeaMessage = JsonSerializer.Deserialize<NmeaMessage>(MessageQueue.TextEncoding.GetString(message));

            Port = nmeaMessage.Port;
            NmeaSentences = nmeaMessage.NmeaSentences;
            Rate = nmeaMessage.Rate;
        }

        public NmeaMessage(Port port, List<string> sentances, int rate)
        {
            Port = port;
            // The caller's list is kept by reference, so editing it afterwards changes this
            // message's sentences.
            NmeaSentences = sentances;
            Rate = rate;
        }
    }
}
