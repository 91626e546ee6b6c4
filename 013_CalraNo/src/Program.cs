/*
 * Builds the PCADL radio service from configuration and keeps the process alive. Start creates the
 * socket client and message manager, points a hub client at the MfInfo URL and starts its
 * connection on the thread pool without awaiting it. It then hands the manager, the hub and the
 * configured update rate to a PcadlService subscribed to the "PCADL" queue before connecting the
 * socket. Main loads appsettings.json with command-line overrides and sleeps forever inside a
 * using on Start's result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IO;
using MessageQueue.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace CalraNo
{
    /// <summary>
    /// Start of the PCADL radio service: the radio connection, its message manager, PCADLQueue and
    /// the MfInfo hub client.
    /// </summary>
    public static class Program
    {
        public static IDisposable Start(IConfiguration configuration)
        {
            var client = new SocketClient(configuration["Configuration:HostAddress"], int.Parse(configuration["Configuration:CtrlPort"]));
            var manager = new PCADLMessageManager(client);
            var hub = new HubClient<PcadlService>(NullLogger<PcadlService>.Instance);
            hub.SetupProxy(configuration["HubUrls:MfInfo"]);
            // Not awaited, so Start returns while the hub may still be connecting, and a failure
            // there is not seen by Start.
            Task.Run(() => hub.StartConnection());
            var service = new PcadlService(manager, hub, int.Parse(configuration["Configuration:UpdateRate"]));
            var queue = new MessageQueue.MessageQueue("PCADL", configuration);
            queue.onMessage += service.OnMessage;
            client.connect();
            return new CompositeDisposable(queue, service, manager, client, hub);
        }

        public static void Main(string[] args)
        {
            var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", false).AddCommandLine(args).Build();
            using (Start(configuration))
            {
                Console.WriteLine("PCADL service answering PCADLQueue");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private sealed class CompositeDisposable : IDisposable
        {
            private readonly IDisposable[] parts;
            public CompositeDisposable(params IDisposable[] parts) => this.parts = parts;
            public void Dispose() => Array.ForEach(parts, p => p.Dispose());
        }
    }
}
