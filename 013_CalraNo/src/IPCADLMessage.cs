/*
 * Declares the contract that CommandMode uses to send a request and take in its reply, and the
 * one-byte protocol codes used by the protocol get and set messages.
 */
using System;
using System.ComponentModel;

namespace CalraNo
{
    public interface IPCADLMessage
    {
        byte[] Message { get; }
        byte ResponseIdentifier { get; }
        /// <summary>
        /// This is the length of the whole reply frame, not only its payload. With zero, the
        /// decoder treats every incoming byte as plain data.
        /// </summary>
        int NoOfResponseBytes { get; }

        void SetResponse(ReadOnlySpan<Byte> response);
        IO.ManagerCommandResponse Response { get; }
    }

    public enum PCADLProtocol
    {
        [Description("Transparent w EOT time-out")]
        TransWEOTTimeOut = 0x00,
        [Description("Transparent w EOT character")]
        TransWEOTChar = 0x01,
        [Description("Packet Switched")]
        PacketSwitched = 0x02,
        [Description("TrimMarkII/IIe")]
        TrimMarkIInIIe = 0x05,
        [Description("TrimTalk 450S")]
        TrimTalk450S = 0x06,
        [Description("SATEL")]
        SATEL = 0x07,
        [Description("TT450S (HW)")]
        TT450SHW = 0x08,
        [Description("TRIMMARK 3")]
        TrimMark3 = 0x09,	
	    [Description("Transparent FST")]
        TransFST = 0x0A 
    }
}
