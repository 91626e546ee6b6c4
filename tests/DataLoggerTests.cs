/*
 * Records a live stream from a Receiver on loopback with StreamManager, then checks what lands in
 * the stream's folder. It expects a CONFIG.gps holding the receiver's configuration frames and a
 * new recording. A recording named four days back must be removed, while one named a day back
 * stays. Frames walks a recorded file frame by frame and lists the message IDs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DataLogger;
using DataLogger.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using WelteRex;
using Xunit;

namespace Tests
{
    public class DataLoggerTests
    {
        /// <summary>
        /// Each frame is a 28-byte header, a body whose length is the UInt16 at header offset 8,
        /// and 4 trailing bytes; the ID is the UInt16 at offset 4. A frame at 0 with body length 20
        /// puts the next frame at 28 + 20 + 4 = 52. The walk stops once fewer than 28 bytes remain.
        /// </summary>
        private static MessageID[] Frames(string path)
        {
            var bytes = File.ReadAllBytes(path);
            var ids = new System.Collections.Generic.List<MessageID>();
            for (int at = 0; at + 28 <= bytes.Length; at += 28 + BitConverter.ToUInt16(bytes, at + 8) + 4)
                ids.Add((MessageID)BitConverter.ToUInt16(bytes, at + 4));
            return ids.ToArray();
        }

        [Fact]
        public void StreamIsRecordedWithItsConfigurationAndOldFilesGo()
        {
            var root = Path.Combine(Path.GetTempPath(), "datalog-" + Guid.NewGuid());
            var folder = Path.Combine(root, "GNSS1");
            Directory.CreateDirectory(folder);
            var old = Path.Combine(folder, DateTime.UtcNow.AddDays(-4).ToString("yyMMdd_HHmmss") + ".gps");
            var recent = Path.Combine(folder, DateTime.UtcNow.AddDays(-1).ToString("yyMMdd_HHmmss") + ".gps");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            using var receiver = new WelteRexReceiver.Receiver("DDNRNNTBN", 5);
            receiver.Listen(3160, "ICOM1");
            receiver.Listen(3161, "ICOM2");
            // Set before connecting, so the configuration captured in CONFIG.gps contains it.
            receiver.Handle("DYNAMICS AIR", "ICOM1");
            var stream = new StreamConfiguration(new IO.Stream { Name = "GNSS1", HostAddress = "127.0.0.1", Port = 3161, PortName = "ICOM2", CtrlPort = 3160 });

            using (var manager = new StreamManager(new GlobalConfiguration(root), new[] { stream }, NullLoggerFactory.Instance))
            {
                manager.Connect();
                var config = Path.Combine(folder, "CONFIG.gps");
                // Polls up to 50 times at 200 ms, about 10 seconds, until CONFIG.gps holds three
                // frames; disposing the manager then ends the recording.
                for (int i = 0; i < 50 && (!File.Exists(config) || Frames(config).Length < 3); i++)
                    Thread.Sleep(200);
            }

            // Sorting by ID makes the check independent of the order the frames were written in.
            Assert.Equal(new[] { MessageID.Version, MessageID.RxConfig, MessageID.LorlerixInfo }, Frames(Path.Combine(folder, "CONFIG.gps")).OrderBy(id => id));
            Assert.Contains("DYNAMICS AIR", File.ReadAllText(Path.Combine(folder, "CONFIG.gps")));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            // The only other file is the new recording, which must hold three frames.
            var recorded = Directory.GetFiles(folder).Single(f => f != recent && !f.EndsWith("CONFIG.gps"));
            Assert.Equal(3, Frames(recorded).Length);
            Directory.Delete(root, true);
        }
    }
}
