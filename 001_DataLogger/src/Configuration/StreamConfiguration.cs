/*
 * Copies one stream's settings from an IO.Stream and throws BadConfigurationException when Name is
 * null, because Name becomes that stream's data subfolder.
 */
using IO.Exceptions;

namespace DataLogger.Configuration
{

    public class StreamConfiguration
    {
        public StreamConfiguration(IO.Stream stream)
        {
            Name = stream.Name;
            if (Name == null)
            {
                throw new BadConfigurationException($"'Name' is required configuration for a stream");
            }

            // IP and CtrlPort address the card's control connection and PortName goes into its LOG
            // commands; none of them is checked here.
            IP = stream.HostAddress;
            Port = stream.Port;
            PortName = stream.PortName;
            CtrlPort = stream.CtrlPort;
        }


        public string Name { get; private set; }
        public string IP { get; private set; }
        public int Port { get; private set; }
        public string PortName { get; private set; }
        public int CtrlPort { get; private set; }
    }
}
