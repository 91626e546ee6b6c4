/*
 * Startup for the systems service: it reads appsettings.json (required, reloaded on change), feeds
 * its NLog section to NLog and binds the same file onto a GenericConfiguration. It then checks for
 * an emergency file, whose trimmed text can pick a recovery action, before any connection is made.
 * Next it opens the message queue and two hub clients, waits for both connections, builds two
 * monitors and passes all of them to a SystemsDriver. The main thread then waits for Ctrl+C, and
 * returning unwinds the nested using blocks in reverse order.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IO;
using MessageQueue;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MessageQueue.SignalR;
using NLog.Extensions.Logging;
using SystemsService.API;

using NLogLoggingConfiguration = NLog.Extensions.Logging.NLogLoggingConfiguration;
using Monitor = SystemsService.API.Monitor;
using SystemsService.Handlers;

namespace SystemsService
{
    public class Program
    {
        private const string EmergencyFile = "/run/media/usbstick/ld900.shtf";
        private const string EmergencySerialPass = "<emergency-serial-passphrase>";
        private const string EmergencyEngAppPass = "<emergency-engineering-app-passphrase>";

        public static int Main(string[] args)
        {
            IConfigurationRoot fileConfig = new ConfigurationBuilder()
                                            .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", false, true)
                                            .Build();

            NLog.LogManager.Configuration = new NLogLoggingConfiguration(fileConfig.GetSection("NLog"));

            GenericConfiguration config = new GenericConfiguration();
            fileConfig.Bind(config);

            using (ManualResetEvent quitEvent = new ManualResetEvent(false))
            using (CancellationTokenSource shutdownTokenSource = new CancellationTokenSource())
            {
                // Setting Cancel keeps the process alive so Main can return normally and dispose
                // everything. The event releases the wait below, and the token ends the connection
                // wait if that wait is still pending.
                Console.CancelKeyPress += (sender, eventArgs) =>
                {
                    eventArgs.Cancel = true;
                    quitEvent.Set();
                    shutdownTokenSource.Cancel();
                };

                using (ILoggerFactory factory = LoggerFactory.Create(builder => builder.AddNLog()))
                {
                    ILogger logger = factory.CreateLogger("Application Main");

                    if (File.Exists(EmergencyFile))
                    {
                        ILogger emergencyLogger = factory.CreateLogger("Emergency Recovery");
                        string pass = File.ReadAllText(EmergencyFile).Trim();

                        // The file text is trimmed, so a trailing newline still matches. Text
                        // matching neither passphrase, or no file at all, skips recovery and
                        // startup continues. The serial branch waits for the console change and
                        // then carries on.
                        if (pass == EmergencySerialPass)
                            OSHandler.EnableSerialConsole(emergencyLogger).Wait();
                        else if (pass == EmergencyEngAppPass)
                        {
                            OSHandler.SetEngineeringApp(true).Wait();
                            OSHandler.Reboot(emergencyLogger);
                        }
                    }

                    // The queue gets the raw configuration root, not the bound object.
                    using (MessageQueue.MessageQueue queue = new MessageQueue.MessageQueue("Systems", fileConfig, factory.CreateLogger<IRabbitMessageQueue>()))
                    using (HubClient<IHubClient> notificationClient = new HubClient<IHubClient>(factory.CreateLogger<IHubClient>()))
                    using (HubClient<IHubClient> positionClient = new HubClient<IHubClient>(factory.CreateLogger<IHubClient>()))
                    {
                        notificationClient.SetupProxy(config.HubUrls.Notification);
                        positionClient.SetupProxy(config.HubUrls.Position);

                        // Both connections start at once. WaitAll returns when both finish, and
                        // cancelling the token first throws OperationCanceledException, so the
                        // driver is never built.
                        Task.WaitAll(new Task[]
                        {
                            notificationClient.StartConnection(),
                            positionClient.StartConnection()
                        }, shutdownTokenSource.Token);

                        using (Monitor monitor = new Monitor())
                        using (Monitor fileMonitor = new Monitor(config.Configuration.Paths.DataLog))
                        {
                            SystemsDriver driver = new SystemsDriver(config, factory.CreateLogger<SystemsDriver>(), queue, 
                                                                     notificationClient, positionClient, monitor, fileMonitor);
                            logger?.LogInformation($"SystemsService v{config.Version} started");

                            // Only the Ctrl+C handler shown sets this event. After the return, the
                            // usings dispose the monitors, hub clients, queue, logger factory,
                            // token source and event.
                            quitEvent.WaitOne();

                            logger?.LogInformation("Shutting down service");
                            return 0;
                        }
                    }
                }
            }
        }
    }
}
