/*
 * Describes serial port settings as a comparable class, plus structs that nest a baud rate and
 * data-stream message options for a COM port. SerialPort.Equals compares all six settings by
 * value, while the ComPort structs define no equality of their own.
 */
namespace Models
{
    public class SerialPort : System.IEquatable<SerialPort>
    {
        public Port Port { get; set; }

        /// <summary>
        /// This is a plain uint, so unlike the Baudrate enum it can hold the rate itself rather
        /// than an index.
        /// </summary>
        public uint Baudrate { get; set; }

        public uint Databits { get; set; }

        public Parity Parity { get; set; }

        public uint Stopbits { get; set; }

        public Protocol Protocol { get; set; }

        public bool Equals(SerialPort other)
        {
            return (Port == other.Port)
              && (Baudrate == other.Baudrate)
              && (Databits == other.Databits)
              && (Parity == other.Parity)
              && (Stopbits == other.Stopbits)
              && (Protocol == other.Protocol);
        }
    }

    public struct ComPort
    {
        public SerialConfig Serial { get; set; }
        public DataConfig Data { get; set; }
    }

    public struct SerialConfig
    {
        public uint Baudrate { get; set; }
    }

    public struct DataConfig
    {
        public string Type { get; set; }
        public ComDataOptions Options { get; set; }
    }

    public struct ComDataOptions
    {
        public string[] Messages { get; set; }
    }
}
