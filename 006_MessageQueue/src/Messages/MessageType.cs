using System;

namespace MessageQueue.Messages
{
    /// <summary>
    /// Kinds of message exchanged between the receiver's services. The numeric values are part of
    /// the wire format, so an existing member must never be renumbered or reused, and new members
    /// go at the end of their block.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Sets PPP1 or PPP2 mode (when credentials are invalid for either, EVAL apps start)
        /// </summary>
        PPPMode = 0,
        /// <summary>
        /// Sets the Rtk corrections source
        /// </summary>
        RtkCorrections = 1,
        /// <summary>
        /// Contains the expected beam id (not inluding manual beam)
        /// </summary>
        LBandBeam = 2,
        /// <summary>
        /// Nmea strings streamn
        /// </summary>
        Nmea = 3,
        /// <summary>
        /// Sets the precision of the data streamed
        /// </summary>
        NmeaPrecision = 4,
        /// <summary>
        /// Enable nmea dqi values in the nmea
        /// </summary>
        NmeaDqi = 5,
        /// <summary>
        /// Sets the nmea talker string, can be BNGNX, GNGGA or GPGGA
        /// </summary>
        NmeaTalker = 6,
        /// <summary>
        /// Streams for Serial
        /// </summary>
        SerialPort = 7,
        /// <summary>
        /// Streams for Network
        /// </summary>
        NetworkPort = 8,
        /// <summary>
        /// Network and Serial streams
        /// </summary>
        Streams = 9,
        /// <summary>
        /// Trinav network
        /// </summary>
        Trinav = 10,
        /// <summary>
        /// Mount antenna inverted
        /// </summary>
        SourceAnt = 11,
        /// <summary>
        /// Lband hdr settings
        /// </summary>
        HdrMode = 12,
        /// <summary>
        /// Manual beam control
        /// </summary>
        UserBeam = 13,
        /// <summary>
        /// Pulse per second output
        /// </summary>
        PPS = 14,
        /// <summary>
        /// Min and max elevation angle of satellites to use
        /// </summary>
        ElevationMask = 15,
        /// <summary>
        /// Imu status
        /// </summary>
        HeadingState = 16,
        /// <summary>
        /// Heading offset
        /// </summary>
        HeadingOffset = 17,
        /// <summary>
        /// Imus
        /// </summary>
        Imu = 18,
        /// <summary>
        /// RTK base station settings
        /// </summary>
        RtkBase = 19,
        /// <summary>
        /// Manual Frequency settings (frequency,baud rate,FEC)
        /// </summary>
        LBandUserBeam = 20,
        /// <summary>
        /// Lorlerix installed
        /// </summary>
        LorlerixCorrections = 21,
        /// <summary>
        /// Ntrip corrections
        /// </summary>
        NtripCorrections = 22,
        /// <summary>
        /// SBAS corrections
        /// </summary>
        SBASCorrections = 23,
        /// <summary>
        /// Receiver information reported by a service.
        /// </summary>
        RxInfo = 24,

        /// <summary>
        /// Version information reported by a service.
        /// </summary>
        Version = 25,
        /// <summary>
        /// Setting and status for Lan
        /// </summary>
        Lan = 26,
        /// <summary>
        /// Current Lan link status, kept apart from the Lan settings message.
        /// </summary>
        LanStatus = 27,
        Wifi = 28,
        AntennaVoltage = 29,
        /// <summary>
        /// Ntrip correction status source
        /// </summary>
        NtripStatus = 30,
        /// <summary>
        /// Fatal errors that could be present because of wrong user config
        /// </summary>
        ErrorStatus = 31,
        /// <summary>
        /// Enum mapping for receiver models
        /// </summary>
        ReceiverModel = 32,
        /// <summary>
        /// Status of the archive.
        /// </summary>
        ArchiveStatus = 33,
        /// <summary>
        /// Sets on/off for spoofing detection
        /// </summary>
        SpoofingDetection = 34,
        /// <summary>
        /// gets the spoofing status
        /// </summary>
        SpoofingStatus = 35,
        /// <summary>
        /// sets the interference detection config
        /// </summary>
        InterferenceConfig = 36,
        /// <summary>
        /// Sets firnware interference filter to use
        /// </summary>
        InterferenceFilter = 37,
        /// <summary>
        /// Gets the interference status
        /// </summary>
        InterferenceStatus = 38,
        /// <summary>
        /// Mounted cards
        /// </summary>
        CardStatus = 39,
        /// <summary>
        /// Undocumented
        /// </summary>
        InterferenceDetection = 40,
        /// <summary>
        /// Turns Glonass and Galileo on/off
        /// </summary>
        TrackingSignals = 41,
        /// <summary>
        /// Enables Raim mode in Glonass and Galileo
        /// </summary>
        RaimMode = 42,
        /// <summary>
        /// Settings for secondary positioning.
        /// </summary>
        SecondaryPositioning = 43,
        /// <summary>
        /// The Ptp members cover the mode, timescale, profile and status of precision time output.
        /// </summary>
        PtpMode = 44,
        PtpTimescale = 45,
        PtpProfile = 46,
        PtpStatus = 47,
        /// <summary>
        /// Threshold settings.
        /// </summary>
        Thresholds = 48,
        /// <summary>
        /// Chooses the primary time source.
        /// </summary>
        PrimaryTimeSource = 49,

        //ocp
        /// <summary>
        /// Frequent data stream routed on to api
        /// </summary>
        Position = 1000,
        /// <summary>
        /// Used in position donfigure, satellite signal info
        /// </summary>
        Corrections = 1001,
        /// <summary>
        /// Contains all base station configs
        /// </summary>
        BaseStation = 1002,
        /// <summary>
        /// Once per second data
        /// </summary>
        Gnss = 1003,
        /// <summary>
        /// Free text carried as a message kind of its own.
        /// </summary>
        String = 1004,
        // Should be lowercase but ocp.inc forces all type messages to be uppercase
        IMU = 1005,
        /// <summary>
        /// Get/Set IMU configs, Lever arm and Rotation
        /// </summary>
        INSOffset = 1006,
        /// <summary>
        /// IMU rotation settings; lever arm offsets use INSOffset.
        /// </summary>
        INSRotation = 1007,
        /// <summary>
        /// Heave filter setting for the inertial system.
        /// </summary>
        INSHeaveFilter = 1008,
        /// <summary>
        /// LBand source antenna
        /// </summary>
        LBandSourceAntenna = 1009,
        /// <summary>
        /// HDR setting in this block; HdrMode in the block above holds the Lband hdr settings.
        /// </summary>
        HDR = 1010,
        /// <summary>
        /// Authorisation code for the receiver.
        /// </summary>
        AuthorisationCode = 1011,
        /// <summary>
        /// Ins clock time
        /// </summary>
        GetDateTimeStamp = 1012,
        /// <summary>
        /// Resets the inertial system.
        /// </summary>
        INSReset = 1013,
        /// <summary>
        /// Inertial data stream.
        /// </summary>
        INSStream = 1014,
        /// <summary>
        /// Spoofing calibration, kept apart from the detection on/off switch and the spoofing
        /// status.
        /// </summary>
        SpoofingCalibration = 1015,
        /// <summary>
        /// Lever arm calibration for the inertial system.
        /// </summary>
        INSLeverArmCalib = 1016,
        /// <summary>
        /// Streams other than the Nmea, inertial and position streams.
        /// </summary>
        OtherStream = 1017,
        /// <summary>
        /// Reports the installation status.
        /// </summary>
        InstallationStatus = 1018,


        /// <summary>
        /// The 2000 and 3000 blocks hold the MF messages: tuning and reset, then mode, frequency,
        /// firmware, serial and status.
        /// </summary>
        MFTuning = 2000,
        MFReset = 2001,

        MFMode = 3000,
        MFFrequency = 3001,
        MFFirmware = 3002,
        MFSerial = 3003,
        MFStatus = 3004,

        /// <summary>
        /// Firmware upgrade exchange: requests, the version response and progress updates.
        /// </summary>
        FMSUpgradeRequest = 4000,
        FMSVersionRequest = 4001,
        FMSVersionResponse = 4002,
        FMSUpgradeProgress = 4003,

        /// <summary>
        /// Router status and configuration.
        /// </summary>
        RouterStatus = 5000,
        RouterConfig = 5001,


        /// <summary>
        /// The 6000 block covers system commands, network, antenna, display brightness, upgrade,
        /// reboot and reset messages.
        /// </summary>
        SystemCmd = 6000,
        SystemLan = 6001,
        SystemWiFi = 6002,
        SystemAntenna = 6003,
        SystemBrightness = 6004,
        SystemBrightnessUp = 6005,
        SystemBrightnessDown = 6006,
        FactoryReset = 6007,

        // Upgrade
        UpgradeFilePath = 6008,
        /// <summary>
        /// Signals that a service is ready.
        /// </summary>
        ServiceReady = 6009,
        /// <summary>
        /// General ready signal, separate from ServiceReady and DisplayReady.
        /// </summary>
        Ready = 6010,
        /// <summary>
        /// Status of the firmware.
        /// </summary>
        FirmwareStatus = 6011,

        // Display app
        UsbStatus = 6012,
        /// <summary>
        /// Brightness as handled by the display app; SystemBrightness and the Up and Down members
        /// are the system block's versions.
        /// </summary>
        Brightness = 6013,
        /// <summary>
        /// Lan speed as used by the display app; SystemLanSpeed is the system block's version.
        /// </summary>
        LanSpeed = 6014,
        SystemLanSpeed = 6015,

        /// <summary>
        /// Triggers file synchronisation.
        /// </summary>
        FileSync = 6016,
        /// <summary>
        /// Each Reboot member restarts one named unit of the receiver.
        /// </summary>
        RebootSOM = 6017,
        RebootGNSS1 = 6018,
        RebootGNSS2 = 6019,
        RebootLBAND = 6020,
        RebootMF = 6021,

        Upgrade = 6022, //Used for triggering upgrade manually

        ExportLogs = 6023, // Used for triggering logs export manually

        /// <summary>
        /// Switches manufacturer mode.
        /// </summary>
        ManufacturerMode = 6024,
        /// <summary>
        /// Announces a factory reset; FactoryReset requests one and FactoryResetStatus reports on
        /// it.
        /// </summary>
        FactoryResetNotification = 6025,
        /// <summary>
        /// Resets settings, kept apart from a full factory reset.
        /// </summary>
        ResetSettings = 6026,

        DisplayReady = 6027, // Notify when display and service apps are ready

        /// <summary>
        /// Status reports for upgrade, factory reset, reboot and authorisation code update.
        /// </summary>
        UpgradeStatus = 6028,
        FactoryResetStatus = 6029,
        RebootStatus = 6030,
        AuthcodeUpdateStatus = 6031,
        /// <summary>
        /// Operating system version.
        /// </summary>
        OsVersion = 6032,

        /// <summary>
        /// File upload status; GetFileUploadStatus asks for it.
        /// </summary>
        FileUploadStatus = 6033,
        GetFileUploadStatus = 6034,

        UpgradeCleanUp = 6035, //Used for triggering upgrade cleanup manually

        /// <summary>
        /// Reads and writes a state value.
        /// </summary>
        GetState = 7000,
        SetState = 7001,

        /// <summary>
        /// PCADL tuning, channel, parameters and status.
        /// </summary>
        PCADLTuning = 8000,
        PCADLChannel = 8001,
        PCADLParams = 8002,
        PCADLStatus = 8003,

        /// <summary>
        /// Installation status and status for Moxa, plus an output reset.
        /// </summary>
        GetMoxaInstallationStatus = 8004,
        OutputReset = 8005,
        MoxaStatus = 8006
    }
}
