/*
 * Builds the Moxa service from configuration and keeps the process alive. Start connects a socket
 * client to a message manager, subscribes a MoxaService built on that manager to the "Moxa" queue,
 * and only then opens the connection. Main loads appsettings.json, lets command-line arguments
 * override it, and sleeps forever inside a using on Start's result.
 */
using System;
using System.Threading;
using IO;
using Microsoft.Extensions.Configuration;

namespace Moxa
{
    /// <summary>
    /// Start of the Moxa service: the console connection, its message manager and MoxaQueue.
    /// </summary>
    public static class Program
    {
        public static IDisposable Start(IConfiguration configuration)
        {
            var client = new SocketClient(configuration["Configuration:HostAddress"], int.Parse(configuration["Configuration:CtrlPort"]));
            var manager = new MoxaMessageManager(client, AccessCredentials.Moxa.UserName, AccessCredentials.Moxa.Password);
            var queue = new MessageQueue.MessageQueue("Moxa", configuration);
            queue.onMessage += new MoxaService(manager).OnMessage;
            client.connect();
            return new CompositeDisposable(queue, manager, client);
        }

        public static void Main(string[] args)
        {
            var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", false).AddCommandLine(args).Build();
            using (Start(configuration))
            {
                Console.WriteLine("Moxa service answering MoxaQueue");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private sealed class CompositeDisposable : IDisposable
        {
            private readonly IDisposable[] parts;
            public CompositeDisposable(params IDisposable[] parts) => this.parts = parts;
            /// <summary>
            /// Disposes in array order, queue first, so incoming messages stop before the manager
            /// and client go; an exception from one part skips the rest.
            /// </summary>
            public void Dispose() => Array.ForEach(parts, p => p.Dispose());
        }
    }
}
