/*
 * Decodes an AssignLBandBeam body: a 4-byte mode, an 8-byte NUL-padded name, then frequency, baud
 * rate and Doppler window as 32-bit unsigned values.
 */
namespace WelteRex.Messages
{
    public class AssignLBandBeam
    {
        public enum BeamMode
        {
            Idle,
            Auto,
            Manual
        }

        public readonly BeamMode mode;
        public readonly string name;
        public readonly uint frequency;
        public readonly uint baudRate;
        public readonly uint dopplerWindow;

        public AssignLBandBeam(NBFMessage message)
        {
            // Rewinds to the body start so a message already read elsewhere still decodes from its
            // first field.
            message.restartRead();
            if (!(message.messageID == MessageID.AssignLBandBeam))
            {
                throw new System.ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            mode = message.getEnum<BeamMode>();
            name = message.getString(8, true);
            frequency = message.getULong();
            baudRate = message.getULong();
            dopplerWindow = message.getULong();

        }
    }
}
