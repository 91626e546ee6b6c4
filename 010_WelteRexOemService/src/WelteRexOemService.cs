/*
 * Runs as a hosted service that wraps an OemDriver. The constructor stores the injected queue, hub
 * clients and loggers, and resolves the receiver card type from configuration. StartAsync builds
 * the driver from that shared state, and StopAsync disposes it. The driver exists only between
 * those two calls, so StopAsync depends on StartAsync having run first.
 */
using IO;
using MessageQueue;
using MessageQueue.SignalR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelteRexOemService {
    public class WelteRexOemService: IHostedService {
        private readonly GenericConfiguration _config;
        private ILogger<WelteRexOemService> _logger;
        private ILogger<DateTime> _timeLogger;
        /// <summary>
        /// Assigned only in StartAsync. It is null until then.
        /// </summary>
        private OemDriver oemDriver;
        private readonly IRabbitMessageQueue _messageQueue;
        private readonly IHubClient _positionHubClient;
        private readonly IHubClient _gnssHubClient;
        private readonly IHubClient _correctionsHubClient;
        private readonly IHubClient _lbandHubClient;
        private readonly IHubClient _insHubClient;
        private readonly IHubClient _interferenceClient;
        private readonly IHubClient _notificationHubClient;
        private readonly CardType cardType;

        public WelteRexOemService (ILogger<WelteRexOemService> logger,
            ILogger<DateTime> timeLogger,
            IRabbitMessageQueue messageQueue,
            IOptions<GenericConfiguration> config,
            IHubClient positionHubClient,
            IHubClient gnssHubClient,
            IHubClient correctionsHubClient,
            IHubClient lbandHubClient,
            IHubClient insHubClient,
            IHubClient interferenceClient,
            IHubClient notificationHubClient) {
            _config = config.Value;
            _logger = logger;
            _messageQueue = messageQueue;
            _positionHubClient = positionHubClient;
            _gnssHubClient = gnssHubClient;
            _correctionsHubClient = correctionsHubClient;
            _lbandHubClient = lbandHubClient;
            _insHubClient = insHubClient;
            _interferenceClient = interferenceClient;
            _notificationHubClient = notificationHubClient;
            _timeLogger = timeLogger;
            // The match ignores case, and the result is ignored. An unrecognised DeviceType leaves
            // cardType at CardType's default value without any error.
            Enum.TryParse (_config.Configuration.DeviceType, true, out cardType);
            // Routes the queue's log output through this service's logger.
            _messageQueue.SetLogger (_logger);
        }
        public Task StartAsync (CancellationToken cancellationToken) {
            _logger?.LogInformation ($"Starting WelteRex OEM Serice v{_config.Version} for receiver: {cardType}");
            // Each hub client and the queue are passed through unchanged, so the driver shares
            // these instances with this service.
            oemDriver = new OemDriver (cardType, _config, _logger, _timeLogger, _messageQueue, _positionHubClient, _gnssHubClient, _correctionsHubClient, _lbandHubClient, _insHubClient, _interferenceClient, _notificationHubClient);
            return Task.CompletedTask;
        }

        public Task StopAsync (CancellationToken cancellationToken) {
            _logger?.LogInformation ("Stopping WelteRex OEM Service");
            // Throws if StartAsync never ran, because oemDriver would still be null.
            oemDriver.Dispose ();
            return Task.CompletedTask;
        }
    }
}
