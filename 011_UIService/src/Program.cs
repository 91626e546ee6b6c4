/*
 * Starts the web host: it caps the thread pool, then builds Kestrel with the Startup class, a
 * required appsettings.json that is reloaded on change, and NLog configured from that file's
 * "NLog" section.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using NLog.Web;
using System.Threading;

namespace UIService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Caps both worker threads and I/O completion threads at 50.
            ThreadPool.SetMaxThreads(50, 50);

            CreateWebHostBuilder(args).Build().Run();
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseUrls("http://*")
                .ConfigureAppConfiguration((host, config) => config.AddJsonFile("appsettings.json", false, true))
                .UseStartup<Startup>()
                .ConfigureLogging((hostContext, logging) =>
                {
                    NLog.LogManager.Configuration = new NLogLoggingConfiguration(hostContext.Configuration.GetSection("NLog"));
                    logging.AddNLog();
                })
                .UseSockets(opt => opt.IOQueueCount = 0)
                .ConfigureKestrel(options =>
                {
                    // Hub connections over WebSockets count against the upgraded limit as well as
                    // the general one.
                    options.Limits.MaxConcurrentConnections = 100;
                    options.Limits.MaxConcurrentUpgradedConnections = 100;
                    // 512,000,000 bytes, about 512 MB, per request body.
                    options.Limits.MaxRequestBodySize = 512000000;
                })
                .UseNLog();
    }
}
