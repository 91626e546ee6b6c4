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

namespace SystemsService.API
{
    /// <summary>
    /// Answers SystemsQueue: the unit's start-up and readiness from the services' ServiceReady,
    /// its versions, card and Linux restarts and the factory reset. Every request gets a reply.
    /// </summary>
    public class SystemsDriver
    {
        private const string SettingsFolder = "/apps/settings";

        private readonly GenericConfiguration _config;
        private readonly ILogger _logger;
        private readonly HashSet<string> readyServices = new HashSet<string>();
        private readonly ConfigState<SystemStatus> startupStatus;
        private readonly ConfigState<SystemStatus> rebootStatus;
        private readonly ConfigState<SystemStatus> factoryResetStatus;

        public SystemsDriver(GenericConfiguration config, ILogger logger, IRabbitMessageQueue messageQueue, IHubClient notificationClient,
            IHubClient positionClient, Monitor monitor, Monitor fileMonitor)
        {
            _config = config;
            _logger = logger;
            var done = new SystemStatus { Complete = true, Progress = 100 };
            startupStatus = new ConfigState<SystemStatus>(StartupStatus(), ModelId.StartupStatus, ReadOnly, notificationClient);
            rebootStatus = new ConfigState<SystemStatus>(done, ModelId.RebootStatus, ReadOnly, notificationClient);
            factoryResetStatus = new ConfigState<SystemStatus>(done, ModelId.FactoryResetStatus, ReadOnly, notificationClient);
            messageQueue.onMessage += OnMessage;
            Task.Run(Start);
        }

        private static Task<CommandResponse> ReadOnly(SystemStatus next, SystemStatus current) => throw new NotSupportedException();

        /// <summary>
        /// Releases the cards from reset and applies the saved LAN and antenna settings again.
        /// </summary>
        private async Task Start()
        {
            try
            {
                await CardHandler.StartAll();
                var lan = await PersistentStorage.GetLAN(LANHandler.FactoryDefaultLAN);
                await LANHandler.SetLAN(lan, await PersistentStorage.GetSpeed(LANHandler.FactoryDefaultSpeed), _logger);
                await AntennaHandler.Update(await PersistentStorage.GetAntenna(AntennaHandler.FactoryDefault), await AntennaHandler.GetCurrent());
            }
            catch (Exception e)
            {
                _logger?.LogError($"Start-up failed: {e.Message}");
            }
        }

        /// <summary>
        /// Complete once every service of Configuration:ExpectedServices reported ready.
        /// </summary>
        private SystemStatus StartupStatus()
        {
            var expected = _config.Configuration.ExpectedServices ?? new string[0];
            string[] waiting;
            lock (readyServices) waiting = expected.Where(s => !readyServices.Contains(s)).ToArray();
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
            lock (readyServices) readyServices.Add(service);
            startupStatus.Force(StartupStatus());
            return CommandResponse.Succeeded();
        }

        private CommandResponse Restart(Card card)
        {
            CardHandler.Reboot(card).Wait();
            return CommandResponse.Succeeded();
        }

        private CommandResponse Reboot()
        {
            rebootStatus.Force(new SystemStatus { Complete = false, Message = "Rebooting", Progress = 0 });
            OSHandler.SynchroniseFilesystem(_logger).Wait();
            return OSHandler.Reboot(_logger).Result;
        }

        /// <summary>
        /// Clears the saved settings and applies the factory LAN and antenna settings.
        /// </summary>
        private CommandResponse FactoryReset()
        {
            factoryResetStatus.Force(new SystemStatus { Complete = false, Message = "Factory reset in progress", Progress = 0 });
            if (Directory.Exists(SettingsFolder))
                foreach (var file in Directory.GetFiles(SettingsFolder))
                    File.Delete(file);
            var response = CommandResponse.FromAll(LANHandler.SetLAN(LANHandler.FactoryDefaultLAN, LANHandler.FactoryDefaultSpeed, _logger).Result,
                AntennaHandler.Update(AntennaHandler.FactoryDefault, AntennaHandler.GetCurrent().Result).Result);
            factoryResetStatus.Force(new SystemStatus { Complete = true, Message = response.Success ? "Factory reset complete" : response.Message, Progress = 100 });
            return response;
        }

        private static string OsVersion()
        {
            var line = File.ReadLines("/etc/os-release").FirstOrDefault(l => l.StartsWith("PRETTY_NAME="));
            return line?.Substring("PRETTY_NAME=".Length).Trim('"') ?? string.Empty;
        }

        private object OnMessage(byte[] message, bool expectsReply)
        {
            try
            {
                var request = new Message(message);
                switch (request.Type)
                {
                    case MessageType.ServiceReady:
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
                        return Restart(Card.SBX);
                    // Before the node restarts, what the server wrote is flushed to storage.
                    case MessageType.RestartHandlerServer:
                        return OSHandler.SynchroniseFilesystem(_logger).Result;
                    case MessageType.LinuxRestart:
                    case MessageType.RestartNode:
                        return Reboot();
                    case MessageType.PreFReset:
                        factoryResetStatus.Force(new SystemStatus { Complete = false, Message = "Factory reset in progress", Progress = 0 });
                        return CommandResponse.Succeeded();
                    case MessageType.LinuxFReset:
                        return FactoryReset();
                }
                return CommandResponse.Failed($"{request.Type} ({request.Direction}) is not handled by Systems");
            }
            catch (Exception e)
            {
                _logger?.LogError($"{e}");
                return CommandResponse.Failed(e.Message);
            }
        }
    }
}
