/*
 * Carries an interference frequency type and a PSD sample source mode, built from an
 * InterferenceMsg or decoded from JSON.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct InterferenceConfigMessage : IMessage
    {
        public MessageType Type => MessageType.InterferenceConfig;
        public InterferenceConfig.FrequencyTypes Frequency { get; set; }
        public InterferenceConfig.DataSourcePSDSamples Mode { get; set; }

        public InterferenceConfigMessage(byte[] message)
        {
            // The payload is decoded as this message itself, while the other constructor reads an
            // InterferenceMsg; both yield only Frequency and Mode.
            var interferenceMessage = JsonSerializer.Deserialize<InterferenceConfigMessage>
                (MessageQueue.TextEncoding.GetString(message));

            Frequency = interferenceMessage.Frequency;
            Mode = interferenceMessage.Mode;
        }

        public InterferenceConfigMessage(InterferenceMsg config)
        {
            Frequency = config.Frequency;
            Mode = config.Mode;
        }
    }
}
