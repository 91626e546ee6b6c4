/*
 * Decodes a ConnectIMU body as two 4-byte enum fields, port first and then IMU.
 */
namespace WelteRex.Messages
{
    public class ConnectIMU
    {
        /// <summary>
        /// The values are wire codes, not positions, so they skip numbers: SPI is 7 and COM4 is 19.
        /// </summary>
        public enum Port
        {
            COM1=1, 
            COM2=2,
            COM3=3,
            SPI=7,
            COM4=19,
            COM5=31
        }

        public readonly Port port;
        public readonly IMU imu;

        public ConnectIMU(NBFMessage message)
        {
            message.restartRead();
            if (!(message.messageID == MessageID.ConnectIMU))
            {
                throw new System.ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            port = message.getEnum<Port>();
            imu = message.getEnum<IMU>();

        }
    }
}
