/*
 * Console entry point that reads appsettings.json, configures NLog from its NLog section and binds
 * the settings to GenericConfiguration. It then builds a message queue, two hub clients, a socket
 * client and a Hemisphere message manager, and passes them to an OemDriver. After connecting the
 * socket and starting both hubs, it blocks until Ctrl+C. The using declarations then dispose
 * everything in reverse order of creation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hemisphere;
using IO;
using MessageQueue;
using MessageQueue.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;

namespace HemisphereOemService
{
    public class Program
    {
        public static int Main(string[] args)
        {
            // The JSON file is required (optional is false) and is reloaded when it changes on
            // disk.
            var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", false, true).Build();
            NLog.LogManager.Configuration = new NLogLoggingConfiguration(configuration.GetSection("NLog"));

            var generic = new GenericConfiguration();
            configuration.Bind(generic);

            using ManualResetEvent cancelEvent = new ManualResetEvent(false);
            using var cts = new CancellationTokenSource();

            Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs cancelEventArgs)
            {
                // Setting Cancel keeps the process alive so Main can log shutdown and run its
                // disposals; the event releases the final wait and the token ends the hub wait.
                cancelEventArgs.Cancel = true;
                cancelEvent.Set();
                cts.Cancel();
            };

            using var loggingFactory = LoggerFactory.Create(config => config.AddNLog());
            
            var logger = loggingFactory.CreateLogger("Application Main");

            using var messageQueue = new MessageQueue.MessageQueue(generic.Configuration.DeviceType, configuration, loggingFactory.CreateLogger<IRabbitMessageQueue>());

            using HubClient<IHubClient> mfInfoHubClient = new HubClient<IHubClient>(loggingFactory.CreateLogger<IHubClient>());
            using HubClient<IHubClient> notificationHubClient = new HubClient<IHubClient>(loggingFactory.CreateLogger<IHubClient>());

            using var client = new SocketClient(generic.Configuration.HostAddress, generic.Configuration.CtrlPort);
 
            using var manager = new HemisphereMessageManager(client);

            mfInfoHubClient.SetupProxy(generic.HubUrls.MfInfo);
            notificationHubClient.SetupProxy(generic.HubUrls.Notification);
            new OemDriver(generic, manager, messageQueue, mfInfoHubClient, notificationHubClient, loggingFactory.CreateLogger("OemDriver"));

            logger?.LogInformation($"HemisphereOemService v{generic.Version} started");

            // The socket connects only after the driver and message manager have been built around
            // it.
            client.connect();

            // Waits for both hub connections. Ctrl+C cancels this wait, and the service shuts
            // down as below.
            try
            {
                Task.WaitAll(new[] { mfInfoHubClient.StartConnection() , notificationHubClient.StartConnection()}, cts.Token);
            }
            catch (OperationCanceledException) { }

            // Blocks until Ctrl+C, even after both hub connections have finished starting.
            cancelEvent.WaitOne();

            logger?.LogInformation("Shutting down service");

            return 0;
        }

    }
}
