/*
 * Defines the UHF link protocols with display text in Description attributes. It also defines a
 * parameter set of protocol, FEC flag, bandwidth and rate, which can travel as event data and
 * reports ModelId.UHFParams.
 */
using System;
using System.ComponentModel;

namespace Models
{
    /// <summary>
    /// Values are explicit and skip 3 and 4; Invalid is -1, so the zero default is TransWEOTTimeOut
    /// rather than Invalid.
    /// </summary>
    public enum UHFProtocol
    {
        [Description("Transparent w EOT time-out")]
        TransWEOTTimeOut = 0,
        [Description("Transparent w EOT character")]
        TransWEOTChar = 1,
        [Description("Packet Switched")]
        PacketSwitched = 2,
        [Description("TrimMarkII/IIe")]
        TrimMarkIInIIe = 5,
        [Description("TrimTalk 450S")]
        TrimTalk450S = 6,
        [Description("SATEL")]
        SATEL = 7,
        [Description("TT450S (HW)")]
        TT450SHW = 8,
        [Description("TRIMMARK 3")]
        TrimMark3 = 9,
        [Description("Transparent FST")]
        TransFST = 10,
        [Description("Invalid Protocol")]
        Invalid = -1
    };

    public class UHFParameters : EventArgs, IModel, IEquatable<UHFParameters>
    {
        public ModelId Id => ModelId.UHFParams;

        public UHFProtocol Protocol { get; set; }

        public bool FEC { get; set; }

        public int Bandwidth { get; set; }

        public int Rate { get; set; }

        /// <summary>
        /// All four settings must match; the order of the checks does not change the result.
        /// </summary>
        public bool Equals(UHFParameters other)
        {
            if (Protocol.Equals(other.Protocol))
            {
                if (FEC.Equals(other.FEC))
                {
                    if (Rate.Equals(other.Rate))
                    {
                        if (Bandwidth.Equals(other.Bandwidth))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
