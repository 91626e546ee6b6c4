/*
 * Builds and runs a console-lifetime generic host that runs WelteRexOemService as a hosted
 * service, with options bound from configuration and NLog for logging. The message queue is
 * created inside the service-configuration callback, named after the configured device type, and
 * registered as a singleton so other services can resolve it. Because the container is handed a
 * ready-made instance rather than building it, Main disposes the queue itself once the host stops.
 */
namespace WelteRexOemService
{
    using System;
    using System.Threading.Tasks;
    using IO;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Options;
    using MessageQueue;
    using MessageQueue.SignalR;
    using Models;
    using NLog;
    using NLog.Web;
    using NLog.Extensions.Logging;

    public class Program
    {
        public static async Task Main(string[] args)
        {
            MessageQueue messageQueue = null;

            var hostBuilder = new HostBuilder()
                .UseNLog()
                .ConfigureAppConfiguration((hostingContext, config) =>
                {
                    // Sources added later override earlier ones for the same key, so command-line
                    // arguments win over environment variables, which win over appsettings.json;
                    // the JSON file is required.
                    config.AddJsonFile($"appsettings.json", optional: false, reloadOnChange: true);
                    config.AddEnvironmentVariables();
                    if (args != null)
                    {
                        config.AddCommandLine(args);
                    }
                })
                .ConfigureServices((hostContext, services) =>
                {
                    LogManager.Configuration = new NLogLoggingConfiguration(hostContext.Configuration.GetSection("NLog"));

                    services.AddOptions();
                    services.AddHostedService<WelteRexOemService>()
                        .Configure<GenericConfiguration>(hostContext.Configuration);
                    
                    // The parse result is not checked: a missing or unrecognised DeviceType leaves
                    // deviceType at CardType's default value, and that name is passed on.
                    Enum.TryParse(hostContext.Configuration.GetSection("Configuration:DeviceType").Value, true, out CardType deviceType);
                    messageQueue = new MessageQueue(deviceType.ToString(), hostContext.Configuration);
                    var rabbitMessageQueue = messageQueue as IRabbitMessageQueue;
                    services.AddSingleton(rabbitMessageQueue);
                    services.AddTransient<IHubClient, HubClient<WelteRexOemService>>();
                    services.AddLogging(config => config.AddNLog(hostContext.Configuration));
                });

            try
            {
                // Start service
                await hostBuilder.RunConsoleAsync();
            }
            finally
            {
                // The queue stays null when building fails before the services callback runs, for
                // example when the required appsettings.json is absent.
                messageQueue?.Dispose();
            }
        }
    }
}
