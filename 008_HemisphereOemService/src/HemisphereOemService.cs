/*
 * Wraps an OEM driver as a hosted service: it keeps the configuration, a logger, a message queue
 * and two hub clients, then hands them to a new OemDriver when the host starts. The driver lives
 * from StartAsync until StopAsync disposes it, so StartAsync must run before StopAsync.
 */
using System;
using System.Threading.Tasks;
using HemisphereOemService;
using IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MessageQueue;
using MessageQueue.SignalR;
using NLog.Extensions.Logging;
using NLog.Targets;

namespace HemisphereOemService
{
    public class HemisphereOemService : IHostedService
    {
        private readonly GenericConfiguration _config;
        private readonly ILogger<HemisphereOemService> _logger;
        private readonly IRabbitMessageQueue _messageQueue;
        private readonly MessageQueue.SignalR.IHubClient _notificationHubClient;
        private readonly MessageQueue.SignalR.IHubClient _mfInfoHubClient;
        private OemDriver oemDriver;

        /// <summary>
        /// Both hub clients share the IHubClient type, so they are told apart only by parameter
        /// position.
        /// </summary>
        public HemisphereOemService(Microsoft.Extensions.Options.IOptions<GenericConfiguration> config, ILogger<HemisphereOemService> logger, IRabbitMessageQueue messageQueue,  IHubClient mfInfoHubClient, IHubClient notificationHubClient)
        {
            _config = config.Value;
            _logger = logger;
            _messageQueue = messageQueue;
            _notificationHubClient = notificationHubClient;
            _mfInfoHubClient = mfInfoHubClient;
            // Routes the queue's own log output through this service's logger before the driver is
            // given the queue.
            _messageQueue.SetLogger(_logger);
        }

        public Task StartAsync(System.Threading.CancellationToken cancellationToken)
        {
            _logger?.LogInformation("Starting Hemisphere OEM Service v{0}", _config.Version);

            // A new driver is built on each start, and it receives the notification client ahead
            // of the info client.
            oemDriver = new OemDriver(_config, _messageQueue, _notificationHubClient, _mfInfoHubClient, _logger);
            
            return Task.CompletedTask;
        }

        public Task StopAsync(System.Threading.CancellationToken cancellationToken)
        {
            _logger?.LogInformation("Stopping Hemisphere OEM Service.");

            oemDriver.Dispose();

            return Task.CompletedTask;
        }
    }
}
