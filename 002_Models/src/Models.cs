/*
 * Defines the shared enumerations, the IModel contract and the ModelInfo flag struct that the
 * other model types in this namespace build on. Most enums number their members from zero in
 * order. Several set explicit values or leave gaps, so a member's numeric value can differ from
 * its position or from the quantity its name suggests. Each IModel implementation reports a fixed
 * ModelId from its Id getter, so a model's kind can be read without a type check.
 */
namespace Models
{
    using System;
    using System.ComponentModel.Design.Serialization;

    #region Enums

    public enum AlignStatus
    {
        GOOD,
        ALIGNING,
        INACTIVE
    };

    /// <summary>
    /// Members carry positional values, not rates: BAUD_1200 is 0 and BAUD_9600 is 3. Casting a
    /// member to an integer therefore gives its index, and getting bits per second needs a separate
    /// mapping.
    /// </summary>
    public enum Baudrate
    {
        BAUD_1200,
        BAUD_2400,
        BAUD_4800,
        BAUD_9600,
        BAUD_19200,
        BAUD_38400,
        BAUD_57600,
        BAUD_115200,
        BAUD_230400,
        BAUD_460800
    };

    /// <summary>
    /// GPS is 0, GALILEO is set to 2 and BEIDOU follows as 3, so no member has the value 1.
    /// </summary>
    public enum CONSTELLATION
    {
        GPS,
        GALILEO = 2,
        BEIDOU,
    };

    public enum CardType
    {
        OEM7700,
        OEM7600_1,
        OEM7600_2
    };

    public enum CorrectionStatus
    {
        NTRIP = 0,
        LBAND_GNSS1,
        LBAND_LBAND
    };

    /// <summary>
    /// Numbering starts at 1, so RESOURCE_WARNING is 9 and the default value 0 matches no member.
    /// </summary>
    public enum ErrorEnum
    {
        TEMPERATURE_WARNING = 1,
        CPU_OVERLOAD,
        COM_PORT_OVERRUN,
        LINK_OVERRUN,
        INPUT_OVERRUN,
        ANTENNA_GAIN_OUT_OF_RANGE,
        INTERFERENCE,
        ALMANAC_UNKNOWN,
        RESOURCE_WARNING
    }

    public enum FILTERID
    {
        PF0,
        PF1
    }

    public enum FILTERMODE
    {
        NOTCHFILTER,
        BANDPASSFILTER,
        NONE
    };

    /// <summary>
    /// Values run from 2 (L1) to 5 (L5), so 0 and 1 are undefined and default(HDRFrequencyBand)
    /// names no band.
    /// </summary>
    public enum HDRFrequencyBand
    {
        L1 = 2,
        L2 = 3,
        LBAND = 4,
        L5 = 5
    };

    public enum IMUState
    {
        Good,
        Warning,
        Bad
    }

    /// <summary>
    /// Implemented by models that identify themselves with a constant ModelId, as RxInfo,
    /// SpoofingStatus, UHFChannel, UHFParameters and UserBeam do.
    /// </summary>
    public interface IModel
    {
        ModelId Id { get; }
    }

    /// <summary>
    /// Values are explicit and not contiguous: 4, 5 and 13 have no member, so a raw number cast to
    /// this enum may fall outside the named set.
    /// </summary>
    public enum INSStatus
    {
        INACTIVE = 0,
        ALIGNING = 1,
        HIGH_VARIANCE = 2,
        SOLUTION_GOOD = 3,
        SOLUTION_FREE = 6,
        ALIGNMENT_COMPLETE = 7,
        DETERMINING_ORIENTATION = 8,
        WAITING_INITIALPOS = 9,
        WAITING_AZIMUTH = 10,
        INITIALIZING_BIASES = 11,
        MOTION_DETECT = 12,
        WAITING_ALIGNMENTORIENTATION = 14
    }

    public enum LBandManBeam
    {
        BEAM_25E = 0,
        BEAM_IOR,
        BEAM_143_5E,
        BEAM_POR,
        BEAM_98W,
        BEAM_AORW
    };

    public enum LBandMode
    {
        AUTO = 0,
        MANUAL = 1,
        USER = 2
    };

    public enum LEVERARMCALIBSTATUS
    {
        IN_PROGRESS = 0,
        COMPLETED = 1,
        FAILURE = 2,
        NOT_STARTED = 3,
    }

    public enum LEVERARMTRIGGER
    {
        STOP = 0,
        NEW = 1,
        ADD = 2,
        RESET = 3
    }

    /// <summary>
    /// The first block counts up from Position at 0. SerialPort, MFInstalled and UHF restart
    /// numbering at 100, 1000 and 2000, and the members after UHF continue from there, so UHFParams
    /// is 2004 and MARINE7000_LICENSE is 2014. Adding a member inside the first block renumbers
    /// every later member of that block but not SerialPort or the blocks after it.
    /// </summary>
    public enum ModelId
    {
        Position,
        Gnss,
        LorlerixCorrections,
        RtkCorrections,
        SbasCorrections,
        RxInfo,
        MFInfo,
        FirmwareUpdateStatus,
        StartupStatus,
        ErrorStatus,
        ReceiverModel,

        ArchiveStatus,
        SpoofingStatus,
        InterferenceStatus,
        TrackingSignals,
        SecondaryPositioningStatus,
        FactoryResetStatus,
        RebootStatus,
        AuthcodeUpdateStatus,
        PTPStatus,
        UploadStatus,
        PrimaryTimeSource,
        PPPMode,
        RTKConfig,
        LbandBeam,
        SourceAnt,
        HDRMode,
        UserBeam,
        MFMode,
        MFFreq,
        SBASCtrl,
        NTRIPMode,
        NTRIPStatus,
        PPSCtrl,
        ElevationMask,
        HeadingState,
        HeadingOffset,
        IMU,
        INSOffset,
        INSRotation,
        INSHeaveFilter,
        RTK,
        NetworkPort,
        Nmea,
        Precision,
        Dqi,
        NmeaTalker,
        Stream,
        SpoofingDetection,
        InterferenceConfig,
        InterferenceFilter,
        Trinav,
        Lan1,
        Lan2,
        Network,
        AntVoltage,
        System,
        Router,
        USBStatus,
        WiFi,
        Brightness,
        Lan2Speed,
        DateTimeStamp,
        InterferenceEnabled,
        Raimmode,
        PTPEnabled,
        PTPProfile,
        PTPTimescale,
        SYSTEM_THRESHOLDS_HDOP,
        SerialPort = 100,

        MFInstalled = 1000,

        UHF = 2000,
        UHFTune,
        UHFChannel,
        UHFInstalled,
        UHFParams,

        MoxaInstalled,
        DisplayReady,
        UpgradeStatus,
        Speed,
        Lan,
        SerialTransceiver,
        Antenna,
        MF_TUNING,
        UNSUPPORTED,
        MARINE7000_LICENSE
}

    /// <summary>
    /// Four independent capability flags; as a struct, its default value has all of them false.
    /// </summary>
    public struct ModelInfo
    {
        // indicates WelteRex ownership of Span model
        public bool Span;

        // indicates LB is installed
        public bool LBand;

        // indicates heading support
        public bool Heading;

        // indicates secondary positioning service support
        public bool SecPos;
    }

    /// <summary>
    /// NONE is explicitly -1, so MHZ_0_15 takes 0 and is the default of an unset NOTCHWIDTH, not
    /// NONE.
    /// </summary>
    public enum NOTCHWIDTH
    {
        NONE = -1,
        MHZ_0_15,
        MHZ_0_5,
        MHZ_1,
        MHZ_2_5
    };

    public enum NtripSource
    {
        LAN1,
        IOLAN
    };

    public enum NtripStat
    {
        UNKNOWN,
        LOCKED,
        NOT_LOCKED
    };

    public enum OFFSETTYPE
    {
        ANT1,
        ALIGN,
        RBV
    }

    public enum PPPMode
    {
        APEX,
        ULTRA,
        AUTO
    };

    public enum PPSControl
    {
        ENABLE,
        DISABLE
    }

    public enum PPSPolarity
    {
        POSITIVE,
        NEGATIVE
    }

    public enum Parity
    {
        NONE,
        EVEN,
        ODD
    }

    /// <summary>
    /// COM1 to COM6 are 1 to 6; ICOM1 jumps to 10, so ICOM7 is 16, MoxaEmulator 17 and USB2 18, and
    /// 7 to 9 are unused.
    /// </summary>
    public enum Port
    {
        NONE,
        COM1,
        COM2,
        COM3,
        COM4,
        COM5,
        COM6,

        ICOM1 = 10,
        ICOM2,
        ICOM3,
        ICOM4,
        ICOM5,
        ICOM6,
        ICOM7,
        MoxaEmulator,
        USB2,
    }

    public enum PositionType
    {
        NONE,
        SINGLEPOINT,
        DGNSS,
        PPP,
        RTK
    };

    public enum Protocol
    {
        RS232,
        RS422,
        RS485
    };

    public enum RXMODEL
    {
        GNSS,
        LBAND
    }

    public enum RxOperatingMode
    {
        UNASSIGNED,
        NCC_CONTROLLED = 7,
        NO_DISABLE = 8,
        BUBBLE = 100,
        MODEL_DENIED = 101
    }

    public enum SBasMode
    {
        OFF,
        AUTO,
        EGNOS,
        WAAS,
        MSAS,
        GAGAN,
        QZSS
    }

    public enum SIGNAL
    {
        BEIDOU,
        BEIDOUB2B,
        BEIDOUB3,
        BEIDOUB2A,
        GALILEO,
        GALE6,
        GALE5B,
        GALE5A_GALALTBOC,
        GLONASS,
        GLOL2,
        GLOL3,
        GPS,
        GPSL5_SBASL5,
    };

    /// <summary>
    /// FROM_NVM is 1 and the next three follow as 2 to 4; 5 is skipped and FROM_DUAL_ANT to
    /// HIGH_ROTATION run 6 to 9.
    /// </summary>
    public enum SOURCESTATUS
    {
        FROM_NVM = 1,
        CALIBRATING,
        CALIBRATED,
        FROM_COMMAND,
        FROM_DUAL_ANT = 6,
        INS_CONVERGING,
        INSUFFICIENT_SPEED,
        HIGH_ROTATION
    }

    public enum SolutionStatus
    {
        GOOD,
        SETTLING,
        BAD
    };

    public enum SolutionType
    {
        UNKNOWN = 0,
        UNCORRECTED = 1,
        DIFFERENTIAL = 2,
        SBAS = 4,
        STANDARD = 5,
        RTK = 6,
        ULTRA = 7,
        APEX = 8,
        APEXAR = 9
    };

    public enum SourceCard
    {
        GNSS1,
        GNSS2,
        LBand
    };

    public enum StatusType
    {
        OK,
        WARRNING_ERROR
    }

    public enum SubscriptionType
    {
        STANDARD = 0,
        STANDARD2 = 1,
        ULTRA = 2,
        ULTRA2 = 3,
        APEX2 = 4,
        APEX5 = 5,
        APEXPRO = 6
    };

    public enum SyncStatus
    {
        NO_SIGNAL,
        SEARCH,
        LOCKED,
    };

    public enum SystemHealthState
    {
        GOOD = 0,
        WARNING = 1,
        BAD = 2
    }

    public enum TRANSLATION_TYPE
    {
        ANT1,
        USER
    };

    public enum ThresholdType
    {
        HDOP
    };

    public enum UPTYPE
    {
        FIRMWARE,
        SCRIPT
    };

    public enum UploadStatus
    {
        NONE,
        INPROGRESS,
        READY
    };
    #endregion -- Enums
}
