/*
 * Property-only data types describing a device setup: firmware and script file names per
 * component, control and data ports, card services, file-system paths, data streams, hub URLs and
 * application launch entries. GenericConfiguration is the root and nests Configuration and
 * HubUrls, and Configuration in turn nests Paths, FileNames and arrays of Service, Stream and
 * AppConfig. None of these types checks or defaults its values, so every range or presence rule
 * lies with the code that fills and reads them.
 */
using System;
using System.Collections.Generic;

namespace IO
{
	public class FirmwareConfig
	{
		/// <summary>
		/// components starts in lower case, unlike every other property here, so any case-sensitive
		/// name match needs a lowercase key.
		/// </summary>
		public IList<Components> components { get; set; }
	}

	public struct Components
	{
		public string GNSS1Firmware { get; set; }
		public string GNSS2Firmware { get; set; }
		public string LBandFirmware { get; set; }

		public string GNSS1Lua { get; set; }
		public string GNSS2Lua { get; set; }
		public string LBandLua { get; set; }
	}

    public class GenericConfiguration
    {
        public string Version { get; set; }
        public Configuration Configuration { get; set; }
        public HubUrls HubUrls { get; set; }
    }

    /// <summary>
    /// Configuration, Paths, FileNames, HubUrls and Components are structs, so a property or list
    /// read returns a copy. Assigning a member through it, as in config.Configuration.UpdateRate =
    /// 5, does not compile; change a copy and assign it back whole.
    /// </summary>
    public struct Configuration
    {
        public string DeviceType { get; set; }
        public string HostAddress { get; set; }
        public int CtrlPort { get; set; }
        /// <summary>
        /// The response ports are strings while CtrlPort and DataPort are int, so the string ones
        /// need parsing before numeric use.
        /// </summary>
        public string CtrlRspPort { get; set; }
        public int DataPort { get; set; }
        public string DataRspPort { get; set; }
        public string WebUI { get; set; }
        public string[] ExpectedServices { get; set; }
        public string MessageBrokerHost { get; set; }
        public int UpdateRate { get; set; }
        public int StatusRate { get; set; }
		public Service[] CardServices { get; set; }
        public Paths Paths { get; set; }
        public FileNames FileNames { get; set; }
        public Stream[] Streams { get; set; }
        public AppConfig[] Sync { get; set; }
        public AppConfig[] Async { get; set; }
    }

	public class Service
	{
		public string RxName { get; set; }
		public string Path { get; set; }

        public string HostAddress { get; set; }
		public int Port { get; set; }
		public int ToutSecs { get; set; }
	}

    public struct Paths
    {
        public string DataLog { get; set; }
        public string USB { get; set; }
        public string ArchiveDestination { get; set; }
        public string ArchiveSource { get; set; }
        public string UpgradeFilesSource { get; set; }
        public string FactoryReset { get; set; }
		public string ExportSupportInfo { get; set; }
		public string UpdateSystemSoftware { get; set; }
		public string FirmwareManagerService { get; set; }
		public string FirmwareUpgraded { get; set; }
		public string SWVersion { get; set; }
        
        public string FirmwareConfig { get; set; }    
    }

    public struct FileNames
    {
        public string ZipFile { get; set; }
    }

    public class Stream
    {
        public string Name { get; set; }
        public string HostAddress { get; set; }
        public int Port { get; set; }
        public string PortName { get; set; }
        public int CtrlPort { get; set; }
    }

    public struct HubUrls
    {
        public string Position { get; set; }
        public string Gnss { get; set; }
        public string Corrections { get; set; }
        public string LBand { get; set; }
        public string Ins { get; set; }
        public string Interference { get; set; }
        public string MfInfo { get; set; }
        public string Notification { get; set; }
        public string StatusMessage { get; set; }
    }

    public class AppConfig
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Args { get; set; }
        public string Heartbeat { get; set; }
    }
}
