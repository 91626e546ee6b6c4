/*
 * Turns SystemsQueue messages into replies about the unit's start-up, settings, restarts and
 * upgrades. The constructor loads each setting from persistent storage into a ConfigState. A
 * setting's update delegate either pushes the value to hardware (LAN, antenna) or only saves it;
 * the status states are read-only and move on through Force calls in this class. The constructor
 * then subscribes OnMessage and runs Start on the thread pool, which releases the cards, reapplies
 * LAN and antenna and runs the firmware check. OnMessage dispatches on message type and, for the
 * settings, on direction: a request reads the state and any other direction writes it.
 * ServiceReady reports build up in readyServices, which drives the startup status and completes a
 * pending auth code update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.Extensions.Logging;
using Models;
using SystemsService.Handlers;
using SystemsService.IO;
using ScriptRunner = SystemsService.Utils.ScriptRunner;

namespace SystemsService.API
{
    /// <summary>
    /// Answers SystemsQueue: the unit's start-up and readiness from the services' ServiceReady,
    /// its versions, card and Linux restarts, the factory reset and the unit's settings (each a
    /// ConfigState whose update applies and saves it). Every request gets a reply.
    /// </summary>
    public class SystemsDriver
    {
        /// <summary>
        /// FactoryReset deletes the files directly in this folder, which also holds OSHandler's
        /// serial_console and engineering_app flag files. Subfolders are left alone.
        /// </summary>
        private const string SettingsFolder = "/apps/settings";
        /// <summary>
        /// Used both when no brightness is saved and on factory reset. BrightnessUp stops at 9.
        /// </summary>
        private const uint DefaultBrightness = 5;

        private readonly GenericConfiguration _config;
        private readonly ILogger _logger;
        /// <summary>
        /// Names of services that sent ServiceReady. It is locked on every access because messages
        /// and the startup status both touch it. A repeated report changes nothing, since it is a
        /// set.
        /// </summary>
        private readonly HashSet<string> readyServices = new HashSet<string>();
        private readonly ConfigState<SystemStatus> startupStatus;
        private readonly ConfigState<SystemStatus> rebootStatus;
        private readonly ConfigState<SystemStatus> factoryResetStatus;
        private readonly ConfigState<SystemStatus> authcodeStatus;
        private readonly ConfigState<Lan> lan;
        private readonly ConfigState<int> lanSpeed;
        private readonly ConfigState<Wifi> wifi;
        private readonly ConfigState<AntennaVoltage> antenna;
        private readonly ConfigState<uint> brightness;
        private readonly ConfigState<bool> displayReady;
        private readonly ConfigState<FirmwareStatus> firmwareStatus;
        private readonly ConfigState<FileUploadStatus> upgradeStatus;
        /// <summary>
        /// True only while the firmware manager runs. It gates whether FirmwareUpgradeStatus
        /// messages are accepted.
        /// </summary>
        private bool firmwareRunning;
        /// <summary>
        /// Its Exists answers GetUSBStatus and guards ExportDataLogs, and its Path is the export
        /// destination.
        /// </summary>
        private readonly Monitor usb;
        /// <summary>
        /// Read by ArchiveStatus, recursively through Monitor.Files. It yields no files while the
        /// folder is absent.
        /// </summary>
        private readonly Monitor dataLog;

        public SystemsDriver(GenericConfiguration config, ILogger logger, IRabbitMessageQueue messageQueue, IHubClient notificationClient,
            IHubClient positionClient, Monitor monitor, Monitor fileMonitor)
        {
            _config = config;
            _logger = logger;
            usb = monitor;
            dataLog = fileMonitor;
            // The status states get ReadOnly as their update, so only the Force calls in this
            // class change them.
            firmwareStatus = new ConfigState<FirmwareStatus>(new FirmwareStatus { Message = "Waiting for the firmware check" }, ModelId.FirmwareUpdateStatus, ReadOnly, notificationClient);
            upgradeStatus = new ConfigState<FileUploadStatus>(new FileUploadStatus(), ModelId.UpgradeStatus, ReadOnly, notificationClient);
            var done = new SystemStatus { Complete = true, Progress = 100 };
            // StartupStatus reads _config and readyServices, so _config must already be assigned
            // above.
            startupStatus = new ConfigState<SystemStatus>(StartupStatus(), ModelId.StartupStatus, ReadOnly, notificationClient);
            rebootStatus = new ConfigState<SystemStatus>(done, ModelId.RebootStatus, ReadOnly, notificationClient);
            factoryResetStatus = new ConfigState<SystemStatus>(done, ModelId.FactoryResetStatus, ReadOnly, notificationClient);
            // An auth code being applied is remembered over the restart that completes it.
            var updating = PersistentStorage.LoadModel(ModelId.AuthcodeUpdateStatus, false).Result;
            authcodeStatus = new ConfigState<SystemStatus>(AuthcodeStatus(updating), ModelId.AuthcodeUpdateStatus, ReadOnly, notificationClient);
            // The lambda reads lanSpeed when an update runs, not when it is built, so referring to
            // a field assigned two lines later works. Every loader here blocks on .Result, so the
            // constructor waits for storage.
            lan = new ConfigState<Lan>(PersistentStorage.GetLAN(LANHandler.FactoryDefaultLAN).Result, ModelId.Lan1,
                (next, current) => LANHandler.SetLAN(next, lanSpeed.State, _logger), notificationClient);
            lanSpeed = new ConfigState<int>(PersistentStorage.GetSpeed(LANHandler.FactoryDefaultSpeed).Result, ModelId.Lan2Speed,
                (next, current) => LANHandler.SetSpeed(next, _logger), notificationClient);
            wifi = new ConfigState<Wifi>(PersistentStorage.GetWiFi(new Wifi()).Result, ModelId.WiFi, Saved<Wifi>(PersistentStorage.UpdateWiFi), notificationClient);
            antenna = new ConfigState<AntennaVoltage>(PersistentStorage.GetAntenna(AntennaHandler.FactoryDefault).Result, ModelId.AntVoltage, AntennaHandler.Update, notificationClient);
            brightness = new ConfigState<uint>(PersistentStorage.LoadModel(ModelId.Brightness, DefaultBrightness).Result, ModelId.Brightness,
                Saved<uint>(value => PersistentStorage.SaveModel(ModelId.Brightness, value)), notificationClient);
            displayReady = new ConfigState<bool>(PersistentStorage.LoadModel(ModelId.DisplayReady, false).Result, ModelId.DisplayReady,
                Saved<bool>(value => PersistentStorage.SaveModel(ModelId.DisplayReady, value)), notificationClient);
            // Subscribing before Start is launched means requests can be answered while the cards
            // and LAN are still being brought up.
            messageQueue.onMessage += OnMessage;
            // Not awaited: the constructor returns at once, and Start's failures are only logged.
            Task.Run(Start);
        }

        /// <summary>
        /// Update delegate for the status states. Calling it throws, and OnMessage turns that into
        /// a failed reply.
        /// </summary>
        private static Task<CommandResponse> ReadOnly<T>(T next, T current) => throw new NotSupportedException();

        /// <summary>
        /// An update that has no hardware to reach: the setting is only saved.
        /// </summary>
        private static Func<T, T, Task<CommandResponse>> Saved<T>(Func<T, Task> save) => async (next, current) =>
        {
            // The current value is ignored. The new one is saved and then reported as succeeded.
            await save(next);
            return CommandResponse.Succeeded();
        };

        /// <summary>
        /// For example, updating = true gives Complete false, Progress 0 and the in-progress
        /// message. False gives Complete true, Progress 100 and an empty message.
        /// </summary>
        private static SystemStatus AuthcodeStatus(bool updating) =>
            new SystemStatus { Complete = !updating, Message = updating ? "Auth code update in progress" : string.Empty, Progress = updating ? 0 : 100 };

        /// <summary>
        /// A non-empty flag marks an auth code being applied; an empty one clears it.
        /// </summary>
        private CommandResponse SetAuthcodeUpdate(bool updating)
        {
            // Saved before the state is forced, so the flag survives a restart that comes before
            // the reply.
            PersistentStorage.SaveModel(ModelId.AuthcodeUpdateStatus, updating).Wait();
            authcodeStatus.Force(AuthcodeStatus(updating));
            return CommandResponse.Succeeded();
        }

        /// <summary>
        /// The protocol saved for each of the receiver's serial ports.
        /// </summary>
        private List<SerialPort> SerialProtocols() =>
            new[] { Port.COM1, Port.COM2, Port.COM3, Port.COM4, Port.COM5, Port.COM6 }
                .Select(port => new SerialPort { Port = port, Protocol = PersistentStorage.GetSerial(port, Protocol.RS232).Result }).ToList();

        /// <summary>
        /// Releases the cards from reset and applies the saved LAN and antenna settings again.
        /// </summary>
        private async Task Start()
        {
            // Steps run in order. An exception in any of them skips the rest, so a card start
            // failure also skips the LAN, antenna and firmware steps.
            try
            {
                await CardHandler.StartAll();
                await LANHandler.SetLAN(lan.State, lanSpeed.State, _logger);
                // The antenna update is given the voltage read back from hardware as its current
                // value.
                await AntennaHandler.Update(antenna.State, await AntennaHandler.GetCurrent());
                await CheckFirmware();
            }
            catch (Exception e)
            {
                _logger?.LogError($"Start-up failed: {e.Message}");
            }
        }

        /// <summary>
        /// Runs the firmware manager (its exit code is its number of errors) unless upgrades kept
        /// failing to finish: the health counter counts the runs that did not come back.
        /// </summary>
        private async Task CheckFirmware()
        {
            var paths = _config.Configuration.Paths;
            await FirmwareHandler.VerifyFirmwareFolder(paths.FirmwareConfig, _logger);
            // An unhealthy counter ends the check with a failed status, and the manager is not
            // run.
            if (!await FirmwareHandler.IsFirmwareUpgradeHealthy())
            {
                firmwareStatus.Force(new FirmwareStatus { Complete = true, Success = false, Progress = 100, Message = "Firmware upgrade stopped after repeated failures" });
                return;
            }
            // The counter is raised before the run and reset only after it returns. A run that
            // never comes back leaves it raised, and repeated such runs make
            // IsFirmwareUpgradeHealthy fail.
            await FirmwareHandler.FirmwareUpgradeHealthCount();
            firmwareRunning = true;
            // Exit code 0 means no errors. For example, an exit code of 2 gives "Firmware upgrade
            // failed with 2 errors".
            var errors = await ScriptRunner.DotNetExitCode(paths.FirmwareManagerService, _logger);
            firmwareRunning = false;
            await FirmwareHandler.ResetFirmwareUpgradeHealthCounter();
            firmwareStatus.Force(new FirmwareStatus
            {
                Complete = true, Success = errors == 0, Progress = 100,
                Message = errors == 0 ? "Firmware up to date" : $"Firmware upgrade failed with {errors} errors",
            });
        }

        /// <summary>
        /// The newest file in the upgrade folder (Paths:UpgradeFilesSource, on the USB stick) or in
        /// the given folder, else the given file.
        /// </summary>
        private string UpgradeFile(string path = null)
        {
            // A null or empty path falls back to the configured upgrade folder.
            path = string.IsNullOrEmpty(path) ? _config.Configuration.Paths.UpgradeFilesSource : path;
            // A path that is neither a folder nor a file gives an empty string, which callers
            // treat as "no file".
            if (!Directory.Exists(path))
                return File.Exists(path) ? path : string.Empty;
            // Only top-level files are considered. Of a.bin written at 10:00 and b.bin at 11:00
            // UTC, b.bin is chosen, and an empty folder gives an empty string.
            return new DirectoryInfo(path).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).Select(f => f.FullName).FirstOrDefault() ?? string.Empty;
        }

        private CommandResponse UpdateSystemSoftware(string path)
        {
            var file = UpgradeFile(path);
            if (file.Length == 0)
                return CommandResponse.Failed("No upgrade file");
            // Progress goes 0/INPROGRESS before the script and 100/READY or 0/NONE after it. The
            // script call blocks this handler until it ends.
            upgradeStatus.Force(new FileUploadStatus { Path = file, Progress = 0, Status = UploadStatus.INPROGRESS });
            // The file is passed quoted, so a path with spaces reaches the script as one argument.
            var response = ScriptRunner.RunRootScript(_config.Configuration.Paths.UpdateSystemSoftware, $"\"{file}\"", _logger).Result;
            upgradeStatus.Force(new FileUploadStatus { Path = file, Progress = response.Success ? 100 : 0, Status = response.Success ? UploadStatus.READY : UploadStatus.NONE });
            return response;
        }

        /// <summary>
        /// Zips Paths:ArchiveSource onto the USB stick.
        /// </summary>
        private CommandResponse ExportDataLogs()
        {
            if (!usb.Exists)
                return CommandResponse.Failed("No USB stick");
            // TrimEnd then "/" leaves exactly one trailing slash: "/run/media/usbstick" and
            // "/run/media/usbstick//" both become "/run/media/usbstick/".
            var zip = new ZipObject
            {
                SourceDir = _config.Configuration.Paths.ArchiveSource,
                DestinationDir = usb.Path.TrimEnd('/') + "/",
                OutputZipFileName = _config.Configuration.FileNames.ZipFile,
                TimeStamp = DateTime.UtcNow,
            };
            return ExportHandler.DoExport(zip, _logger).Result;
        }

        /// <summary>
        /// The data logger's folder: recording once it holds files, an hour for each hourly file.
        /// </summary>
        private DataLogStatus ArchiveStatus()
        {
            // Read once, so Status, Hours and MBytes describe the same listing.
            var files = dataLog.Files;
            // Hours counts .gps files except those ending CONFIG.gps. MBytes truncates, so
            // 3,500,000 bytes in total gives 3.
            return new DataLogStatus
            {
                Status = files.Length > 0,
                Size = new DataSize { Hours = files.Count(f => f.EndsWith(".gps") && !f.EndsWith("CONFIG.gps")), MBytes = (int)(files.Sum(f => new FileInfo(f).Length) / (1024 * 1024)) },
            };
        }

        /// <summary>
        /// Complete once every service of Configuration:ExpectedServices reported ready.
        /// </summary>
        private SystemStatus StartupStatus()
        {
            // With no expected services configured, start-up counts as complete at 100%.
            var expected = _config.Configuration.ExpectedServices ?? new string[0];
            string[] waiting;
            // The snapshot is taken under the lock. Ready services that are not expected do not
            // count.
            lock (readyServices) waiting = expected.Where(s => !readyServices.Contains(s)).ToArray();
            // With three expected and one waiting, Progress is (3 - 1) * 100 / 3 = 66, by integer
            // division.
            return new SystemStatus
            {
                Complete = waiting.Length == 0,
                Message = waiting.Length == 0 ? "Startup complete" : "Waiting for " + string.Join(", ", waiting),
                Progress = expected.Length == 0 ? 100 : (expected.Length - waiting.Length) * 100 / expected.Length,
            };
        }

        private CommandResponse ServiceReady(string service)
        {
            _logger?.LogInformation($"{service} is ready");
            // A repeated report leaves the set unchanged but still republishes the status.
            lock (readyServices) readyServices.Add(service);
            startupStatus.Force(StartupStatus());
            // An auth code update is complete once the unit has started again after it.
            if (startupStatus.State.Complete && !authcodeStatus.State.Complete)
                SetAuthcodeUpdate(false);
            return CommandResponse.Succeeded();
        }

        private CommandResponse Restart(Card card)
        {
            // Blocks until the card's reset has finished, and only then replies.
            CardHandler.Reboot(card).Wait();
            return CommandResponse.Succeeded();
        }

        private CommandResponse Reboot()
        {
            // Forced before the sync and reboot, so readers see the reboot in progress. Nothing
            // here sets it complete again.
            rebootStatus.Force(new SystemStatus { Complete = false, Message = "Rebooting", Progress = 0 });
            // Flushes pending writes before the reboot script runs.
            OSHandler.SynchroniseFilesystem(_logger).Wait();
            return OSHandler.Reboot(_logger).Result;
        }

        /// <summary>
        /// Clears the saved settings and applies the factory LAN and antenna settings; the others go
        /// back to what a unit without saved settings starts with.
        /// </summary>
        private CommandResponse FactoryReset()
        {
            factoryResetStatus.Force(new SystemStatus { Complete = false, Message = "Factory reset in progress", Progress = 0 });
            // The settings files are deleted first, so the defaults applied below are what a later
            // start would load anyway.
            if (Directory.Exists(SettingsFolder))
                foreach (var file in Directory.GetFiles(SettingsFolder))
                    File.Delete(file);
            // Set before the LAN update because lan's update delegate reads lanSpeed.State.
            lanSpeed.ForceQuiet(LANHandler.FactoryDefaultSpeed);
            // Both LAN and antenna are applied even if one fails. FromAll combines their responses
            // into one.
            var response = CommandResponse.FromAll(lan.ForceUpdate(LANHandler.FactoryDefaultLAN).Result, antenna.ForceUpdate(AntennaHandler.FactoryDefault).Result);
            // These take the same defaults the constructor uses when nothing is saved: an empty
            // Wifi, DefaultBrightness and false.
            wifi.ForceQuiet(new Wifi());
            brightness.ForceQuiet(DefaultBrightness);
            displayReady.ForceQuiet(false);
            // On failure the status shows the combined failure message, yet it is still marked
            // complete at 100.
            factoryResetStatus.Force(new SystemStatus { Complete = true, Message = response.Success ? "Factory reset complete" : response.Message, Progress = 100 });
            return response;
        }

        /// <summary>
        /// request.Data must be a JsonElement. Any other type throws, which OnMessage returns as a
        /// failed reply.
        /// </summary>
        private static T Data<T>(Message request) => ((JsonElement)request.Data).Deserialize<T>();

        private static string OsVersion()
        {
            // For example, PRETTY_NAME="Example Linux" gives Example Linux. Without that line the
            // result is an empty string.
            var line = File.ReadLines("/etc/os-release").FirstOrDefault(l => l.StartsWith("PRETTY_NAME="));
            return line?.Substring("PRETTY_NAME=".Length).Trim('"') ?? string.Empty;
        }

        private object OnMessage(byte[] message, bool expectsReply)
        {
            try
            {
                var request = new Message(message);
                // For the settings cases, Direction Request reads the state and any other
                // direction writes the payload.
                var read = request.Direction == MessageDirection.Request;
                switch (request.Type)
                {
                    case MessageType.ServiceReady:
                        // Deserializes the whole raw message, not request.Data, as a ServiceReady.
                        return ServiceReady(JsonSerializer.Deserialize<ServiceReady>(message).Service);
                    case MessageType.GetStartupStatus:
                        return startupStatus.State;
                    case MessageType.GetSystemReadiness:
                        return startupStatus.State.Complete;
                    case MessageType.GetVersion:
                        return _config.Version;
                    case MessageType.GetOsVersion:
                        return OsVersion();
                    case MessageType.GetRebootStatus:
                        return rebootStatus.State;
                    case MessageType.GetFactoryResetStatus:
                        return factoryResetStatus.State;
                    case MessageType.Gnss1Restart:
                    case MessageType.RestartHandlerGNSS1:
                        return Restart(Card.GNSS1);
                    case MessageType.Gnss2Restart:
                    case MessageType.RestartHandlerGNSS2:
                        return Restart(Card.GNSS2);
                    case MessageType.LBandRestart:
                    case MessageType.RestartHandlerLBand:
                        return Restart(Card.LBAND);
                    case MessageType.MFRestart:
                        // MFRestart resets the SBX card.
                        return Restart(Card.SBX);
                    // Before the node restarts, what the server wrote is flushed to storage.
                    case MessageType.RestartHandlerServer:
                        return OSHandler.SynchroniseFilesystem(_logger).Result;
                    case MessageType.LinuxRestart:
                    case MessageType.RestartNode:
                        return Reboot();
                    case MessageType.PreFReset:
                        // Marks the reset as started so status readers see it before LinuxFReset
                        // arrives. Nothing is deleted yet.
                        factoryResetStatus.Force(new SystemStatus { Complete = false, Message = "Factory reset in progress", Progress = 0 });
                        return CommandResponse.Succeeded();
                    case MessageType.LinuxFReset:
                        return FactoryReset();
                    // The self-test's next start is in the engineering app.
                    case MessageType.EnterManufactureMode:
                        OSHandler.SetEngineeringApp(true).Wait();
                        return CommandResponse.Succeeded();
                    // Each guarded read case must come before its unguarded write case, or writes
                    // would catch reads too.
                    case MessageType.GetLan when read:
                        return lan.State;
                    case MessageType.GetLan:
                        return lan.Update(Data<Lan>(request)).Result;
                    case MessageType.GetLan2Speed when read:
                        return lanSpeed.State;
                    case MessageType.GetLan2Speed:
                        return lanSpeed.Update(Data<int>(request)).Result;
                    case MessageType.GetWifi when read:
                        return wifi.State;
                    case MessageType.GetWifi:
                        return wifi.Update(Data<Wifi>(request)).Result;
                    case MessageType.GetAntennaVoltage when read:
                        return antenna.State;
                    case MessageType.GetAntennaVoltage:
                        return antenna.Update(Data<AntennaVoltage>(request)).Result;
                    case MessageType.GetBrightness when read:
                        return brightness.State;
                    case MessageType.GetBrightness:
                        return brightness.Update(Data<uint>(request)).Result;
                    case MessageType.BrightnessUp:
                        // Capped at 9, so an Update is still issued at 9 with the same value.
                        return brightness.Update(Math.Min(9, brightness.State + 1)).Result;
                    case MessageType.BrightnessDown:
                        // Checked at 0 because uint subtraction would wrap to uint.MaxValue.
                        return brightness.Update(brightness.State == 0 ? 0 : brightness.State - 1).Result;
                    case MessageType.GetDisplayStatus when read:
                        return displayReady.State;
                    case MessageType.GetDisplayStatus:
                        return displayReady.Update(Data<bool>(request)).Result;
                    case MessageType.GetSerialPort when read:
                        return SerialProtocols();
                    case MessageType.GetSerialPort:
                        // Saved straight to storage with no ConfigState, so nothing is applied to
                        // hardware or notified.
                        var serial = Data<SerialPort>(request);
                        PersistentStorage.UpdateSerial(serial.Port, serial.Protocol).Wait();
                        return CommandResponse.Succeeded();
                    case MessageType.AuthCode:
                        // Any non-empty payload marks an update in progress. A null or empty one
                        // clears it.
                        return SetAuthcodeUpdate(!string.IsNullOrEmpty(Data<string>(request)));
                    case MessageType.GetAuthcodeUpdateStatus:
                        return authcodeStatus.State;
                    // The firmware manager's progress, while it runs; a late one does not hide its result.
                    case MessageType.FirmwareUpgradeStatus when firmwareRunning:
                        firmwareStatus.Force(Data<FirmwareStatus>(request));
                        return CommandResponse.Succeeded();
                    case MessageType.GetFirmwareReadiness:
                        return firmwareStatus.State;
                    case MessageType.UpdateSystemSw:
                        return UpdateSystemSoftware(Data<string>(request));
                    case MessageType.GetUpgradeStatus:
                        return upgradeStatus.State;
                    case MessageType.GetUpgradeFileName:
                        // Always uses the configured upgrade folder.
                        return UpgradeFile();
                    case MessageType.ExportDataLogs:
                        return ExportDataLogs();
                    case MessageType.GetArchiveStatus:
                        return ArchiveStatus();
                    case MessageType.GetUSBStatus:
                        return usb.Exists;
                }
                // Reached for any type and direction no case matched, so such requests still get a
                // reply.
                return CommandResponse.Failed($"{request.Type} ({request.Direction}) is not handled by Systems");
            }
            catch (Exception e)
            {
                // Any handler exception, including one wrapped by .Result or .Wait, is logged in
                // full and returned as a failure instead of escaping the queue callback.
                _logger?.LogError($"{e}");
                return CommandResponse.Failed(e.Message);
            }
        }
    }
}
