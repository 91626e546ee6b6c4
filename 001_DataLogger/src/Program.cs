/*
 * Entry point: loads appsettings.json and its NLog section, binds them into GenericConfiguration,
 * builds the global and per-stream configurations, starts a StreamManager, and then blocks until
 * Ctrl+C. An exception during setup or connection is logged and gives exit code 1, and a normal
 * shutdown returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using DataLogger.Configuration;

namespace DataLogger
{
    public class Program
	{
		public static int Main(string[] args)
		{
            IConfigurationRoot appConfiguration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", false, true)
                .Build();
            NLog.LogManager.Configuration = new NLogLoggingConfiguration(appConfiguration.GetSection("NLog"));

            var config = new GenericConfiguration();
            appConfiguration.Bind(config);

            using var cancelEvent = new ManualResetEvent(false);
            using var onShutdown = new CancellationTokenSource();

            Console.CancelKeyPress += (sender, cancelEventArgs) =>
            {
                // Cancelling the default termination lets Main return normally, so the using
                // declarations dispose the manager, the logger factory and the events.
                cancelEventArgs.Cancel = true;
                cancelEvent.Set();
                onShutdown.Cancel();
            };

            using var loggerFactory = LoggerFactory.Create(builder => { builder.AddNLog(); });
            var logger = loggerFactory.CreateLogger("Application Main");
            logger?.LogInformation("DataLogger v" + config.Version + " started");

            try
			{
                var generalConfig = config.Configuration;
                var paths = generalConfig.Paths;
                var global = new GlobalConfiguration(paths.DataLog);
				var streams = new List<StreamConfiguration>();
				foreach (var stream in generalConfig.Streams)
				{
                    streams.Add(new StreamConfiguration(stream));
				}
                // Because it is declared inside the try, the manager is disposed when the try
                // block ends, after the shutdown message and before Main returns.
                using var manager = new StreamManager(global, streams, loggerFactory);
                manager.Connect();

                logger?.LogInformation("Streams init finished!");

                // Blocks the main thread until the Ctrl+C handler sets the event.
                cancelEvent.WaitOne();
                logger?.LogInformation("Shutting down service");

            }
			catch (Exception e)
			{
				logger?.LogCritical(e, $"Exception while running");
				return 1;
			}
			return 0;
		}
	}
}
