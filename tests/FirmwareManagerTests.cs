/*
 * Tests the firmware soft load and the card version check against a receiver listening on a local
 * port and the broker on localhost. Record builds S-record lines so that a test can write a small
 * firmware file to the temp folder. The first test loads that file through Utils.PerformUpgrade
 * with a queue, and the second through SoftLoadProcess with no queue. The third compares the
 * versions a responder reports with the section's targets before it upgrades anything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FirmwareManagerService;
using FirmwareManagerService.SoftLoad;
using MessageQueue;
using Microsoft.Extensions.Logging.Abstractions;
using Models;
using Xunit;

namespace Tests
{
    public class FirmwareManagerTests
    {
        /// <summary>
        /// The count covers the address, the data and the checksum byte, hence the +1. The checksum
        /// is the ones' complement of the low byte of the count plus every byte; the byte cast
        /// drops the higher bits, so sums past 255 still work. Example: Record("S7", "00000000")
        /// gives count 5 and sum 5, so the checksum is 0xFA and the line is "S70500000000FA".
        /// </summary>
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
            // Port 3170 matches the section below, so the load reaches this receiver.
            receiver.Listen(3170, "ICOM1");
            var file = Path.Combine(Path.GetTempPath(), "OM7MR0900RN0000.shex");
            // The S0 header holds the same text as UpgradeVersion, which the receiver reports as
            // its firmware after a good load.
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

        [Fact]
        public void BadRecordFailsTheSoftLoad()
        {
            using var receiver = new WelteRexReceiver.Receiver("DSNRNNTBN", 9);
            receiver.Listen(3171, "ICOM1");
            var file = Path.Combine(Path.GetTempPath(), "OM7MR0901RN0000.shex");
            var header = Record("S0", "0000" + Convert.ToHexString(Encoding.ASCII.GetBytes("OM7MR0901RN0000")));
            // The header's last two hex digits, its checksum, become 00, so the first record is
            // expected to fail its check.
            File.WriteAllLines(file, new[] { header.Substring(0, header.Length - 2) + "00", Record("S7", "00000000") });
            var section = new RxSection { RxName = "OEM7600_2", IpAddress = "127.0.0.1", Port = 3171 };
            var upgrade = new RxSection.Upgrade { File = file, Type = RxSection.UpgradeType.HEX, UpgradeVersion = "OM7MR0901RN0000" };

            var result = new SoftLoadProcess(section, upgrade, null).Upgrade();

            Assert.False(result.Success);
            Assert.Contains("Invalid S-record", result.Message);
            // The receiver still reports OM7MR0810RN0000, not the file's version.
            Assert.Equal("OM7MR0810RN0000", receiver.Firmware);
            File.Delete(file);
        }

        [Fact]
        public void OnlyCardsReportingOtherVersionsAreUpgraded()
        {
            using var queue = new MessageQueue.MessageQueue("FMS", SharedLibrariesTests.Broker());
            using var card = new Responder("CardVersions", m => new RxVersionModel("CardVersions", "DDNRNNTBN", "OM7MR0810RN0000", "1.0"));
            var section = new RxSection
            {
                RxName = "CardVersions", Port = 1,
                Firmware = new RxSection.Upgrade { File = "OM7MR0810RN0000.shex", UpgradeVersion = "OM7MR0810RN0000" },
                Lua = new RxSection.Upgrade { File = "lua_1.1.shex", UpgradeVersion = "1.1" },
            };
            var entry = new KeyValuePair<string, RxSection>("CardVersions", section);
            var errors = new ConcurrentBag<string>();
            int total = 0, done = 0;

            // Only the Lua target differs from what the card reports, so only Lua needs an upgrade
            // and total comes out as 1.
            Assert.True(Utils.CollectCardInformation(queue, entry, errors, null, ref total).Result);
            Assert.Equal(MessageType.UrlGetVersion, card.Next(MessageType.UrlGetVersion).Type);
            Assert.Equal(1, total);
            Assert.False(section.Firmware.NeedsUpgrade);
            Assert.True(section.Lua.NeedsUpgrade);

            // With the Lua target now equal to the card's 1.0, UpgradeCard is expected to load
            // nothing and to add no error.
            section.Lua.UpgradeVersion = "1.0";
            Utils.UpgradeCard(queue, entry, errors, null, NullLoggerFactory.Instance, ref total, ref done).Wait();
            Assert.Equal(0, done);
            Assert.Empty(errors);
        }
    }
}
