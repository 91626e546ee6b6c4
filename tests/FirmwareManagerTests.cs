using System;
using System.IO;
using System.Linq;
using System.Text;
using FirmwareManagerService;
using MessageQueue;
using Xunit;

namespace Tests
{
    public class FirmwareManagerTests
    {
        private static string Record(string type, string addressAndData)
        {
            var bytes = Convert.FromHexString(addressAndData);
            var count = bytes.Length + 1;
            var checksum = (byte)~(count + bytes.Sum(b => b));
            return $"{type}{count:X2}{addressAndData}{checksum:X2}";
        }

        [Fact]
        public void FirmwareIsSoftLoadedFromSRecords()
        {
            using var systems = new Responder("Systems", m => null);
            using var queue = new MessageQueue.MessageQueue("FMS", SharedLibrariesTests.Broker());
            using var receiver = new WelteRexReceiver.Receiver("DSNRNNTBN", 9);
            receiver.Listen(3170, "ICOM1");
            var file = Path.Combine(Path.GetTempPath(), "OM7MR0900RN0000.shex");
            File.WriteAllLines(file, new[]
            {
                Record("S0", "0000" + Convert.ToHexString(Encoding.ASCII.GetBytes("OM7MR0900RN0000"))),
                Record("S3", "00001000" + "0102030405060708"),
                Record("S3", "00001008" + "090A0B0C0D0E0F10"),
                Record("S7", "00000000"),
            });
            var section = new RxSection { RxName = "OEM7600_2", IpAddress = "127.0.0.1", Port = 3170 };
            var upgrade = new RxSection.Upgrade { File = file, Type = RxSection.UpgradeType.HEX, UpgradeVersion = "OM7MR0900RN0000" };

            Assert.True(Utils.PerformUpgrade(queue, null, section, upgrade, 0, 1));

            Assert.Equal(MessageType.FirmwareUpgradeStatus, systems.Next(MessageType.FirmwareUpgradeStatus).Type);
            Assert.Equal("OM7MR0900RN0000", receiver.Firmware);
            File.Delete(file);
        }
    }
}
