/*
 * Runs the Systems service inside the test process as a single class fixture and drives it through
 * the broker, the notification hub and the files of the device environment. SystemsServiceHost
 * builds a SystemsDriver on the "Systems" queue and sends requests from a second queue. It records
 * each hub push in Pushed while forwarding it to the web hub, and it leaves a firmware file that
 * keeps the firmware manager busy. Each test asks the service, then checks GPIO values, the state
 * folder's logs, files under /apps and the USB folder, or tool output. The fixture is shared, so
 * tests see what earlier tests left.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.Extensions.Logging.Abstractions;
using Models;
using SystemsService.API;
using Monitor = SystemsService.API.Monitor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Systems service as Program wires it; the tests run inside stubs/devicelinux/run.sh, so
    /// its GPIO, LAN and reboot jobs reach only the stand-in.
    /// </summary>
    public sealed class SystemsServiceHost : IDisposable
    {
        /// <summary>
        /// Folder taken as the mounted USB stick; tests create or delete it to plug or unplug the
        /// stick.
        /// </summary>
        public const string Usb = "/run/media/usbstick";
        /// <summary>
        /// Folder where reboot.log and upgrade.log are read, under DEVICE_LINUX, or under
        /// /tmp/devicelinux when that variable is unset.
        /// </summary>
        public static readonly string State = Path.Combine(Environment.GetEnvironmentVariable("DEVICE_LINUX") ?? "/tmp/devicelinux", "state");
        public readonly MessageQueue.MessageQueue Client = new MessageQueue.MessageQueue("SystemsTest", SharedLibrariesTests.Broker());
        private readonly MessageQueue.MessageQueue queue;
        private readonly HubClient<IHubClient> notification = new HubClient<IHubClient>(null);
        /// <summary>
        /// Records each push the driver makes. Its Inner is the notification hub, so the web hub
        /// gets the pushes too.
        /// </summary>
        public readonly SharedLibrariesTests.RecordingHub Pushed = new SharedLibrariesTests.RecordingHub();
        private const string FirmwareFolder = "/tmp/firmware/OEM7700";
        private const string FirmwareFile = FirmwareFolder + "/OM7MR9999RN0000.shex";
        /// <summary>
        /// The outermost firmware folder this fixture made, or null when both folders already
        /// existed; Dispose deletes it.
        /// </summary>
        private readonly string created;

        public SystemsServiceHost()
        {
            // Without the marker file the fixture fails, and with it every test in the class.
            Assert.True(File.Exists("/apps/.device-linux"), "Run the tests inside stubs/devicelinux/run.sh");
            queue = new MessageQueue.MessageQueue("Systems", SharedLibrariesTests.Broker());
            // ExpectedServices sets the names the startup test waits for, and GetVersion reads
            // back Version.
            var config = new GenericConfiguration
            {
                Version = "9.8.7",
                Configuration = new Configuration
                {
                    ExpectedServices = new[] { "OEM7700", "SBX4" },
                    Paths = new Paths { DataLog = "/apps/datalog", ArchiveSource = "/apps/datalog/", UpgradeFilesSource = Usb + "/upgrade", UpdateSystemSoftware = "/usr/sbin/update-software", FirmwareManagerService = Path.Combine(UIHost.Root, "003_FirmwareManagerService/bin/Debug/net10.0/FirmwareManagerService.dll") },
                    FileNames = new FileNames { ZipFile = "datalogs_" },
                },
                HubUrls = new HubUrls { Notification = UIHost.Url + "/api/notify" },
            };
            // The hub is wired and connected before the driver is built, so the driver's first
            // pushes are forwarded.
            Pushed.Inner = notification;
            notification.SetupProxy(config.HubUrls.Notification);
            notification.StartConnection().Wait();
            // A firmware file for the primary card keeps the firmware manager asking its version
            // (the card service is not running) for about 30 s.
            created = new[] { "/tmp/firmware", FirmwareFolder }.FirstOrDefault(folder => !Directory.Exists(folder));
            Directory.CreateDirectory(FirmwareFolder);
            File.WriteAllText(FirmwareFile, "S0");
            // The driver is not kept in a field; tests reach it only through queue and Pushed.
            new SystemsDriver(config, NullLogger<SystemsDriver>.Instance, queue, Pushed, null, new Monitor(), new Monitor(config.Configuration.Paths.DataLog));
        }

        /// <summary>
        /// Requests default to the Request direction, and Result blocks for up to the 30 s timeout.
        /// </summary>
        public T Ask<T>(MessageType type, MessageDirection direction = MessageDirection.Request, object data = null) =>
            Client.SendAsync<T, Message>(new Message(direction, type, data), "SystemsQueue", "SystemsExchange", TimeSpan.FromSeconds(30)).Result;

        /// <summary>
        /// Reads all output before WaitForExit, so a full pipe cannot stall the tool.
        /// </summary>
        public static string Run(string tool, string args)
        {
            var process = Process.Start(new ProcessStartInfo(tool, args) { RedirectStandardOutput = true });
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>
        /// The sysfs value file ends in a newline, hence the Trim.
        /// </summary>
        public static string Pin(int number) => File.ReadAllText($"/sys/class/gpio/gpio{number}/value").Trim();

        /// <summary>
        /// One line per reboot. Tests compare the counts before and after, so earlier reboots do
        /// not matter.
        /// </summary>
        public static int Reboots() => File.Exists(Path.Combine(State, "reboot.log")) ? File.ReadAllLines(Path.Combine(State, "reboot.log")).Length : 0;

        /// <summary>
        /// Closes the queues and the hub first, then removes the firmware file and only the folders
        /// that the constructor made.
        /// </summary>
        public void Dispose()
        {
            queue.Dispose();
            Client.Dispose();
            notification.Dispose();
            File.Delete(FirmwareFile);
            if (created != null)
                Directory.Delete(created, true);
        }
    }

    [Collection("UI")]
    public class SystemsServiceTests : IClassFixture<SystemsServiceHost>
    {
        private readonly SystemsServiceHost systems;

        /// <summary>
        /// The UIHost comes from the "UI" collection; only the fixture is kept.
        /// </summary>
        public SystemsServiceTests(UIHost ui, SystemsServiceHost host) => systems = host;

        [Fact]
        public void StartupCompletesOnceEveryExpectedServiceIsReady()
        {
            var browser = new HubClient<SystemStatus>(null);
            var notifications = new BlockingCollection<JsonElement>();
            browser.SetupProxy(UIHost.Url + "/api/notify");
            browser.On<JsonElement>("Notification", notifications.Add);
            browser.StartConnection().Wait();
            var status = systems.Ask<SystemStatus>(MessageType.GetStartupStatus);
            // Before any ServiceReady the status is incomplete, lists both expected services and
            // stands at 0.
            Assert.Equal((false, "Waiting for OEM7700, SBX4", 0), (status.Complete, status.Message, status.Progress));

            systems.Client.SendMessage(new ServiceReady("OEM7700"), QueueAddress.SystemsQ, QueueAddress.SystemsEx);
            systems.Client.SendMessage(new ServiceReady("SBX4"), QueueAddress.SystemsQ, QueueAddress.SystemsEx);

            JsonElement update;
            // Skips notifications until one has StartupStatus.Complete set to true; each wait
            // allows 5 s.
            do Assert.True(notifications.TryTake(out update, 5000));
            while (!update.TryGetProperty("StartupStatus", out var startup) || !startup.GetProperty("Complete").GetBoolean());
            Assert.True(systems.Ask<bool>(MessageType.GetSystemReadiness));
            Assert.Equal("9.8.7", systems.Ask<string>(MessageType.GetVersion));
            browser.Dispose();
        }

        [Fact]
        public void CardRestartHoldsItsResetPinLowThenReleasesIt()
        {
            // The restart is sent without waiting for it, so the pin can be watched while the
            // restart runs.
            var restart = systems.Client.SendAsync<CommandResponse, Message>(new Message(MessageDirection.Command, MessageType.Gnss2Restart), "SystemsQueue", "SystemsExchange", TimeSpan.FromSeconds(30));

            // Polls up to 40 times at 50 ms, 2 s in all, for pin 497 to go low.
            for (int i = 0; i < 40 && SystemsServiceHost.Pin(497) != "0"; i++)
                Thread.Sleep(50);
            Assert.Equal("0", SystemsServiceHost.Pin(497));
            // The reply arrives only after the pin is back at 1.
            Assert.True(restart.Result.Success);
            Assert.Equal("1", SystemsServiceHost.Pin(497));
        }

        [Fact]
        public void RebootRequestReachesTheRebootStandIn()
        {
            var before = SystemsServiceHost.Reboots();

            Assert.True(systems.Ask<CommandResponse>(MessageType.LinuxRestart, MessageDirection.Command).Success);

            // Exactly one reboot line is added.
            Assert.Equal(before + 1, SystemsServiceHost.Reboots());
            Assert.Equal((false, "Rebooting"), (systems.Ask<SystemStatus>(MessageType.GetRebootStatus).Complete, systems.Ask<SystemStatus>(MessageType.GetRebootStatus).Message));
        }

        [Fact]
        public void ManufactureModeTurnsOnTheEngineeringAppForTheNextStart()
        {
            // The flag is deleted first, so the "1" read below must come from this command.
            File.Delete(SystemsService.Handlers.OSHandler.EngineeringAppFlag);

            Assert.True(systems.Ask<CommandResponse>(MessageType.EnterManufactureMode, MessageDirection.Command).Success);

            Assert.Equal("1", File.ReadAllText(SystemsService.Handlers.OSHandler.EngineeringAppFlag));
        }

        [Fact]
        public void EmergencyCheckIgnoresAFileWhoseTextDoesNotMatch()
        {
            Directory.CreateDirectory(SystemsServiceHost.Usb);
            // The stick gets a file whose text does not match, and serial_console is removed, so
            // its reappearance would show the check acting.
            File.WriteAllText("/run/media/usbstick/ld900.shtf", "not a passphrase");
            File.Delete("/apps/settings/serial_console");
            var before = SystemsServiceHost.Reboots();
            // The program as built, its hubs pointed at the test's web service.
            var bin = Path.Combine(Path.GetTempPath(), "systems-" + Guid.NewGuid());
            Directory.CreateDirectory(bin);
            foreach (var file in Directory.GetFiles(Path.Combine(UIHost.Root, "014_SystemsService/bin/Debug/net10.0")))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(bin, "appsettings.json"), File.ReadAllText(Path.Combine(bin, "appsettings.json")).Replace("http://127.0.0.1/", UIHost.Url + "/"));
            var program = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(bin, "SystemsService.dll")) { RedirectStandardOutput = true });
            try
            {
                // ReadLine gives null at the end of the output, which counts as not started; the
                // spin allows 30 s.
                Assert.True(SpinWait.SpinUntil(() => program.StandardOutput.ReadLine()?.Contains("started") == true, 30000));
            }
            finally
            {
                // The program is killed and the file and folder are removed even when the assert
                // fails.
                program.Kill();
                File.Delete("/run/media/usbstick/ld900.shtf");
                Directory.Delete(bin, true);
            }

            // Neither a reboot nor a serial_console file followed the non-matching text.
            Assert.Equal(before, SystemsServiceHost.Reboots());
            Assert.False(File.Exists("/apps/settings/serial_console"));
        }

        [Fact]
        public void LanSetIsAppliedByTheToolsAndReadBack()
        {
            var lan = new Lan { Dhcp = false, IpAddress = "10.20.30.40", Subnet = "255.255.0.0", Gateway = "10.20.0.1" };
            Assert.True(systems.Ask<CommandResponse>(MessageType.GetLan, MessageDirection.Command, lan).Success);

            Assert.Equal("10.20.30.40", systems.Ask<Lan>(MessageType.GetLan).IpAddress);
            Assert.Contains("inet addr:10.20.30.40  Bcast:10.20.30.255  Mask:255.255.0.0", SystemsServiceHost.Run("/sbin/ifconfig", "eth0"));
            Assert.Contains("10.20.0.1", SystemsServiceHost.Run("/sbin/route", "-n"));
            // 300 is not a valid octet, so the set fails and the previous address stays.
            Assert.False(systems.Ask<CommandResponse>(MessageType.GetLan, MessageDirection.Command, new Lan { IpAddress = "300.1.1.1", Subnet = "255.0.0.0", Gateway = "10.0.0.1" }).Success);
            Assert.Equal("10.20.30.40", systems.Ask<Lan>(MessageType.GetLan).IpAddress);
        }

        [Fact]
        public void AntennaSetDrivesItsPinsAndIsSaved()
        {
            var antenna = new AntennaVoltage { GnssPrimary = true, GnssSecondary = false, LbandVoltage = true, MfVoltage = true };
            Assert.True(systems.Ask<CommandResponse>(MessageType.GetAntennaVoltage, MessageDirection.Command, antenna).Success);

            // Pins 500 to 503 follow GnssPrimary, GnssSecondary, LbandVoltage and MfVoltage, in
            // that order.
            Assert.Equal(("1", "0", "1", "1"), (SystemsServiceHost.Pin(500), SystemsServiceHost.Pin(501), SystemsServiceHost.Pin(502), SystemsServiceHost.Pin(503)));
            Assert.False(systems.Ask<AntennaVoltage>(MessageType.GetAntennaVoltage).GnssSecondary);
            // The setting is also kept in PersistentStorage.
            Assert.True(PersistentStorage.GetAntenna(new AntennaVoltage()).Result.MfVoltage);
        }

        [Fact]
        public void BrightnessStaysWithinItsRangeAndWifiIsKept()
        {
            Assert.True(systems.Ask<CommandResponse>(MessageType.GetBrightness, MessageDirection.Command, 9u).Success);
            // Up from 9 leaves 9, so 9 is the top of the range; the reply to Up is not checked.
            systems.Ask<CommandResponse>(MessageType.BrightnessUp, MessageDirection.Command);
            Assert.Equal(9u, systems.Ask<uint>(MessageType.GetBrightness));
            Assert.True(systems.Ask<CommandResponse>(MessageType.BrightnessDown, MessageDirection.Command).Success);
            Assert.Equal(8u, systems.Ask<uint>(MessageType.GetBrightness));

            Assert.True(systems.Ask<CommandResponse>(MessageType.GetWifi, MessageDirection.Command, new Wifi { WifiMode = true, ApName = "unit-7", ApPassword = "pw" }).Success);
            Assert.Equal("unit-7", systems.Ask<Wifi>(MessageType.GetWifi).ApName);
        }

        [Fact]
        public void ExportZipsTheDataLogsOntoTheUsbStick()
        {
            // Removing the stick folder means there is no stick and no zip from an earlier run, so
            // Single below finds exactly one zip.
            if (Directory.Exists(SystemsServiceHost.Usb)) Directory.Delete(SystemsServiceHost.Usb, true);
            Directory.CreateDirectory("/apps/datalog/GNSS1");
            File.WriteAllText("/apps/datalog/GNSS1/261213_100000.gps", "recorded");
            Assert.False(systems.Ask<bool>(MessageType.GetUSBStatus));
            Assert.False(systems.Ask<CommandResponse>(MessageType.ExportDataLogs, MessageDirection.Command).Success);

            Directory.CreateDirectory(SystemsServiceHost.Usb);
            Assert.True(systems.Ask<bool>(MessageType.GetUSBStatus));
            Assert.True(systems.Ask<DataLogStatus>(MessageType.GetArchiveStatus).Status);
            Assert.True(systems.Ask<CommandResponse>(MessageType.ExportDataLogs, MessageDirection.Command).Success);

            // The zip name starts with the configured ZipFile prefix, and the entries are relative
            // to ArchiveSource, /apps/datalog/.
            var zip = Directory.GetFiles(SystemsServiceHost.Usb, "datalogs_*.zip").Single();
            using var archive = ZipFile.OpenRead(zip);
            Assert.Contains(archive.Entries, e => e.FullName == "GNSS1/261213_100000.gps");
        }

        [Fact]
        public void UpgradeRunsTheUpgradeScriptOnTheFileFoundOnTheStick()
        {
            Directory.CreateDirectory(SystemsServiceHost.Usb + "/upgrade");
            File.WriteAllText(SystemsServiceHost.Usb + "/upgrade/unit-2.1.swu", "image");
            Assert.Equal(SystemsServiceHost.Usb + "/upgrade/unit-2.1.swu", systems.Ask<string>(MessageType.GetUpgradeFileName));

            // An empty string lets the service use the file it found on the stick.
            Assert.True(systems.Ask<CommandResponse>(MessageType.UpdateSystemSw, MessageDirection.Command, string.Empty).Success);

            // The upgrade tool logs the path it was given, followed by " 5".
            Assert.Contains(SystemsServiceHost.Usb + "/upgrade/unit-2.1.swu 5", File.ReadAllText(Path.Combine(SystemsServiceHost.State, "upgrade.log")));
            Assert.Equal(UploadStatus.READY, systems.Ask<FileUploadStatus>(MessageType.GetUpgradeStatus).Status);
            // A path the test never creates fails.
            Assert.False(systems.Ask<CommandResponse>(MessageType.UpdateSystemSw, MessageDirection.Command, "/apps/none/unit.swu").Success);
        }

        [Fact]
        public void FirmwareManagerProgressBecomesTheFirmwareReadiness()
        {
            // Pulls the FirmwareStatus, under the FirmwareUpdateStatus key, out of every recorded
            // push whose data is such a dictionary, in send order.
            FirmwareStatus[] Pushed() => systems.Pushed.Sent.Select(s => s.Item2).OfType<Dictionary<string, FirmwareStatus>>().Select(d => d["FirmwareUpdateStatus"]).ToArray();

            // The firmware manager is still asking for card versions, so an incomplete "Getting
            // current firmware versions" push is expected within 30 s.
            Assert.True(SpinWait.SpinUntil(() => Pushed().Any(f => f.Message == "Getting current firmware versions" && !f.Complete), 30000));
            var readiness = systems.Ask<FirmwareStatus>(MessageType.GetFirmwareReadiness);
            // Readiness reports the same message as the latest push.
            Assert.Equal(Pushed().Last().Message, readiness.Message);
        }
    }
}
