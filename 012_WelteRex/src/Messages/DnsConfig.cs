namespace WelteRex.Messages
{
    /// <summary>
    /// orders the receiving to use a dynamic or a static DNS configuration. If Dynamic one of a limiting number (three) of DNS name server can be automatically acquired from DHCP or RA. If Static is selected you then input specifies an IP address.
    /// </summary>
    public class DnsConfig
    {
        /// <summary>
        /// Number of DNS servers
        /// </summary>
        public int NumDnsServers;

        /// <summary>
        /// Input IP Address
        /// </summary>
        public string IpAddress;

        public DnsConfig(NBFMessage message)
		{
			message.restartRead();
            if (!(message.messageID == MessageID.DnsConfig))
            {
                throw new System.ArgumentException("Incorrect MessageID of NBF Message", message.FullMessage.ToString());
            }
            // The count is a 4-byte int.
            NumDnsServers = message.getEnum<int>();
            // Zero means no address field follows, and IpAddress stays null.
            if (NumDnsServers != 0)
            {
                // The address is NUL-terminated, at most 16 bytes, and padded to a 4-byte
                // boundary.
                IpAddress = message.getDynamicString(16);
            }
        }
	}
}
