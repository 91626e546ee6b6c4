/*
 * Carries a lever-arm calibration's Offset and Trigger under the INSLeverArmCalib type, taken from
 * a LeverArmCalibration either directly or after decoding one from JSON.
 */
using Models;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class INSLeverArmCalibrationMessage : IMessage
    {
        public MessageType Type => MessageType.INSLeverArmCalib;
        public OFFSETTYPE Offset { get; set; }
        public LEVERARMTRIGGER Trigger { get; set; }

        public INSLeverArmCalibrationMessage(byte[] message)
        {
            // The payload is decoded as a LeverArmCalibration, not as this message, so its JSON
            // shape follows that model's properties.
            var calibration = JsonSerializer.Deserialize<LeverArmCalibration>
                (MessageQueue.TextEncoding.GetString(message));

            Offset = calibration.Offset;
            Trigger = calibration.Trigger;
        }

        public INSLeverArmCalibrationMessage(LeverArmCalibration calibration)
        {
            Offset = calibration.Offset;
            Trigger = calibration.Trigger;
        }
    }
}
