/*
 * Defines two tracking-signal messages. TrackingSignalsMessage carries a TrackSignal value, and
 * GetTrackSignalMessage asks either for all signals or for one named signal. Neither type
 * implements IMessage, though each exposes a Type. Both can be rebuilt from JSON decoded with
 * MessageQueue.TextEncoding.
 */
using System;
using System.Text;
using System.Text.Json;
using Models;

namespace MessageQueue.Messages
{
    public struct TrackingSignalsMessage
    {

        public MessageType Type => MessageType.TrackingSignals;

        public TrackSignal Signals { get; set; }


        public TrackingSignalsMessage(byte[] message)
        {
            var value = JsonSerializer.Deserialize<TrackingSignalsMessage>(MessageQueue.TextEncoding.GetString(message));
            Signals = value.Signals;
        }

        public TrackingSignalsMessage(TrackSignal signals)
        {
            Signals = signals;
        }


    }


    public class GetTrackSignalMessage
    {
        public MessageType Type => MessageType.GetTrackingSignals;

        public bool GetAll { get; set; }

        public string Signal { get; set; }

        public GetTrackSignalMessage(byte[] message)
        {
            var value = JsonSerializer.Deserialize<GetTrackSignalMessage>(MessageQueue.TextEncoding.GetString(message));
            GetAll = value.GetAll;
            Signal = value.Signal;
        }

        /// <summary>
        /// JsonSerializer also uses this constructor. So a JSON body with no GetAll field still
        /// deserialises with GetAll true, and Signal stays null.
        /// </summary>
        public GetTrackSignalMessage()
        {
            GetAll = true;
        }

        /// <summary>
        /// Naming a single signal sets GetAll to false.
        /// </summary>
        public GetTrackSignalMessage(string signal)
        {
            GetAll = false;
            Signal = signal;
        }


    }
}
