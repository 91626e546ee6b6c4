/*
 * Tests for the device protocol libraries. The WelteRex and Hemisphere message managers run over a
 * Loopback link: the test reads what was sent and writes the device's replies. The Moxa and PCADL
 * parsers are fed bytes directly. Each Send returns a task that completes when the matching
 * acknowledgement is read.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalraNo;
using CalraNo.Messages;
using Hemisphere;
using Hemisphere.Messages;
using Models;
using Moxa;
using WelteRex;
using Xunit;

namespace Tests
{
    public class DeviceLibrariesTests
    {
        [Fact]
        public void WelteRexAcksAreMatchedToTheCommand()
        {
            using var link = new Loopback();
            using var manager = new WelteRexMessageManager(link.Client);

            // The command goes out framed by CRLF on both sides.
            var ok = manager.Send("LOG VERSIONB ONCE", TimeSpan.FromSeconds(2), 3);
            Assert.Equal("\r\nLOG VERSIONB ONCE\r\n", link.Read());
            // An <OK line acknowledges the pending command.
            link.Write("<OK\r\n");
            Assert.True(ok.Result.success);

            var error = manager.Send("LOG NOSUCHB ONCE", TimeSpan.FromSeconds(2), 3);
            link.Read();
            link.Write("<ERROR:Invalid Message ID\r\n");
            var response = error.Result;
            Assert.False(response.success);
            // The text after <ERROR: becomes the response.
            Assert.Equal("Invalid Message ID", response.response);
        }

        [Fact]
        public void WelteRexFramesAreDecodedAndBadCrcDropped()
        {
            using var link = new Loopback();
            using var manager = new WelteRexMessageManager(link.Client);
            var received = new BlockingCollection<NBFMessage>();
            manager.OnMessage += received.Add;
            var frame = new BinaryCommand((ushort)MessageID.Version).ULong(7).FixedString("OM7", 8).Generate();
            // The generated frame ends with its CRC, so the CRC over the whole block is zero.
            Assert.Equal(0u, WelteRexCRC.CalculateBlockCRC32(frame));
            var corrupt = (byte[])frame.Clone();
            // Byte 30 lies in the body, past the 28-byte header, so only the CRC check can reject
            // this copy.
            corrupt[30] ^= 0xFF;

            // Noise, then the corrupt frame, then the good one in a single write; only the good
            // frame may be delivered.
            link.Write(Encoding.ASCII.GetBytes("noise").Concat(corrupt).Concat(frame).ToArray());

            Assert.True(received.TryTake(out var message, 5000));
            Assert.Equal(MessageID.Version, message.messageID);
            Assert.Equal(7u, message.getULong());
            Assert.Equal("OM7", message.getString(8));
            // Nothing else arrives within 300 ms, so neither the noise nor the corrupt frame was
            // delivered.
            Assert.False(received.TryTake(out _, 300));
        }

        [Fact]
        public void HemisphereBeaconStatusAndAckOfTheSentCommand()
        {
            using var link = new Loopback();
            using var manager = new HemisphereMessageManager(link.Client);
            var received = new BlockingCollection<HemisphereMessage>();
            manager.OnMessage += received.Add;

            var ack = manager.Send("$GPMSK,313.5,M,,A", TimeSpan.FromSeconds(2), 3);
            Assert.Contains("$GPMSK,313.5,M,,A\r\n", link.Read());
            // This ACK names 300.0, not the 313.5 that was sent, so it does not complete the
            // command; the CS0 line is a beacon status message.
            link.Write("$PCSI,ACK,GPMSK,300.0,M,,A\r\n$PCSI,CS0,3.1,S123,313.5,M,100,A,42,18,95,2,411,0,10,29\r\n");
            // The command is still pending after half a second.
            Assert.False(ack.Wait(500));
            link.Write("$PCSI,ACK,GPMSK,313.5,M,,A\r\n");
            Assert.True(ack.Result.success);

            Assert.True(received.TryTake(out var message, 5000));
            var status = new BeaconStatus(message);
            // From the CS0 fields: frequency 313.5, M for manual frequency mode, A for auto RTCM
            // rate, SNR 18, station ID 411, and AGC gain 29 from the last field.
            Assert.Equal(313.5, status.Frequency);
            Assert.Equal(BeaconStatus.Mode.Manual, status.FrequencyMode);
            Assert.Equal(BeaconStatus.Mode.Auto, status.RTCMRateMode);
            Assert.Equal(18, status.SignalToNoiseRatio);
            Assert.Equal(411, status.StationID);
            Assert.Equal(29, status.AutomaticGainControlGain);
        }

        /// <summary>
        /// A link whose first send fails, as when the connection is lost.
        /// </summary>
        private class FirstSendFails : IO.IClient
        {
            public IO.IClient Link;
            private bool failed;
            public event IO.OnDataDelegate OnData { add => Link.OnData += value; remove => Link.OnData -= value; }
            /// <summary>
            /// Throws IOException on the first call only and forwards every later call to Link.
            /// </summary>
            public void Send(ReadOnlySpan<byte> data)
            {
                if (!failed) { failed = true; throw new System.IO.IOException("connection lost"); }
                Link.Send(data);
            }
        }

        [Fact]
        public void AFailedSendFailsItsCommandAndTheNextIsSent()
        {
            using var link = new Loopback();
            using var manager = new HemisphereMessageManager(new FirstSendFails { Link = link.Client });

            // The first command meets the failing send; the second must still be written and
            // acknowledged.
            var lost = manager.Send("$GPMSK,300.0,M,,A", TimeSpan.FromSeconds(2), 1);
            var ack = manager.Send("$GPMSK,313.5,M,,A", TimeSpan.FromSeconds(2), 1);
            Assert.Contains("$GPMSK,313.5,M,,A", link.Read());
            link.Write("$PCSI,ACK,GPMSK,313.5,M,,A\r\n");

            Assert.True(ack.Result.success);
            // The lost command's task faults instead of staying pending.
            Assert.ThrowsAny<Exception>(() => lost.Result);
        }

        [Fact]
        public void MoxaPortViewIsParsed()
        {
            var view = Encoding.ASCII.GetBytes("v\r\n<< Main menu->Serial settings->Port 2 >>\r\nPort 2\r\nBaud rate: 19200\r\n" +
                "Data bits: 7\r\nStop bits: 2\r\nParity: Even\r\nInterface: RS-485\r\nPress any key to continue");

            var port = MoxaParser.ParseSerialPortConfiguration(view);

            // Port 2 in the menu view maps to ICOM2.
            Assert.Equal(Port.ICOM2, port.Port);
            Assert.Equal(19200u, port.Baudrate);
            Assert.Equal(7u, port.Databits);
            Assert.Equal(2u, port.Stopbits);
            Assert.Equal(Parity.EVEN, port.Parity);
            Assert.Equal(Protocol.RS485, port.Protocol);
            // The view with the menu path header is identified as PortMenuPattern; without that
            // header it is PortPattern.
            Assert.Equal((byte)ExpectedPatternTypes.PortMenuPattern, MoxaParser.IdentifyPattern(view));
            Assert.Equal((byte)ExpectedPatternTypes.PortPattern, MoxaParser.IdentifyPattern(Encoding.ASCII.GetBytes("Port 2\r\nBaud rate: 19200")));
        }

        [Fact]
        public void PcadlReplyIsCheckedAndSplitFromRadioData()
        {
            var request = new GetChannelMessage();
            // The request's bytes sum to zero modulo 256.
            Assert.Equal(0, request.Message.Aggregate(0, (sum, b) => sum + b) % 256);
            var decoder = new PCADLDecoder();
            decoder.Expect(request.NoOfResponseBytes);
            // The reply is 0x01, the response ID, channel 5, then the checksum over the first
            // three bytes.
            byte[] reply = { 0x01, request.ResponseIdentifier, 0x05, 0 };
            reply[3] = PCADLMessageBase.GenerateChecksum(reply.Take(3));
            // Same shape with channel 6 but the checksum of the good reply, so it fails the check.
            var badReply = new byte[] { 0x01, request.ResponseIdentifier, 0x06, reply[3] };

            // Bytes are fed one at a time; the test expects Add to return a frame only for the
            // complete reply with a matching checksum.
            var decoded = new byte[] { 0x41, 0x42 }.Concat(badReply).Concat(reply).Select(decoder.Add).Where(r => r != null).ToList();

            var frame = Assert.Single(decoded);
            Assert.Equal(reply, frame);
            // The rejected bytes, including the bad reply, are kept in order in the data buffer.
            Assert.Equal(new byte[] { 0x41, 0x42 }.Concat(badReply), decoder.GetDataBuffer());
            // The span skips the two leading bytes and the checksum, leaving only the channel byte
            // 0x05.
            request.SetResponse(frame.AsSpan(2, frame.Length - 3));
            Assert.Equal(5, request.Channel);
        }
    }
}
