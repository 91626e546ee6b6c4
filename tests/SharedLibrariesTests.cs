/*
 * Holds what the other test files share, and tests the shared libraries: the broker configuration
 * every queue uses, a hub client that records pushes, a request and reply through the broker,
 * ConfigState's update rule and PersistentStorage. The assembly attribute makes xUnit run the
 * tests one after another, which the fixed ports, the shared broker, the /apps folders and the
 * device files used across these files need.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.Extensions.Configuration;
using Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The module initializer below runs when the test assembly loads, before any test or fixture
    /// starts a service.
    /// </summary>
    internal static class TestProcess
    {
        /// <summary>
        /// The services of the unit, each a process of its own when run, share this one test
        /// process and block pool threads while they wait on their devices: start with enough.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start() => System.Threading.ThreadPool.SetMinThreads(100, 100);
    }

    public class SharedLibrariesTests
    {
        /// <summary>
        /// Every queue in the tests is built from this configuration, so they all reach the broker
        /// on localhost.
        /// </summary>
        public static IConfiguration Broker() => new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["Configuration:MessageBrokerHost"] = "localhost" })
            .Build();

        [Fact]
        public async Task RequestThroughBrokerIsAnsweredWithPayload()
        {
            using var service = new MessageQueue.MessageQueue("TestService", Broker());
            using var client = new MessageQueue.MessageQueue("TestClient", Broker());
            // The handler runs for each message arriving at TestServiceQueue, and its return value
            // is the reply. Data arrives as a JsonElement, so it is read again as an int: 21 in a
            // Request gives 42, and any other direction gives -1.
            service.onMessage += (body, expectsReply) =>
            {
                var request = new Message(body);
                var value = JsonSerializer.Deserialize<int>(((JsonElement)request.Data).GetRawText());
                return request.Direction == MessageDirection.Request ? value * 2 : -1;
            };
            IMessage message = new Message(MessageDirection.Request, MessageType.GetLan, 21);

            var reply = await client.SendAsync<int, IMessage>(message, "TestServiceQueue", "TestServiceExchange", TimeSpan.FromSeconds(10));

            Assert.Equal(42, reply);

            // A publish to a service that is not running fails the channel: the queue connects
            // again and closes the connection it leaves.
            var connections = BrokerConnections();
            Assert.True(connections >= 2, "the broker lists this test's two connections");
            client.SendMessage(new Message(MessageDirection.Set, MessageType.GetLan), "NoSuchQueue", "NoSuchExchange");
            await Task.Delay(2000);
            Assert.Equal(42, await client.SendAsync<int, IMessage>(message, "TestServiceQueue", "TestServiceExchange", TimeSpan.FromSeconds(10)));
            // Connections that earlier tests closed may still be leaving, never new ones coming.
            Assert.InRange(BrokerConnections(), 0, connections);
        }

        /// <summary>
        /// Counts the broker's connections as the lines rabbitmqctl prints, one pid per connection,
        /// with -q leaving out its banner. The output is read to the end before WaitForExit, so a
        /// full pipe cannot stall the tool.
        /// </summary>
        private static int BrokerConnections()
        {
            // Called past the wrapper in /usr/sbin, which the device-Linux stand-in covers, with the
            // broker's own Erlang cookie.
            var start = new System.Diagnostics.ProcessStartInfo("/usr/lib/rabbitmq/bin/rabbitmqctl", "-q list_connections pid") { RedirectStandardOutput = true };
            start.Environment["HOME"] = "/var/lib/rabbitmq";
            using var rabbitmqctl = System.Diagnostics.Process.Start(start);
            var lines = rabbitmqctl.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            rabbitmqctl.WaitForExit();
            return lines.Length;
        }

        /// <summary>
        /// Records what is sent, and hands it on to Inner when there is one.
        /// </summary>
        public class RecordingHub : IHubClient
        {
            public readonly ConcurrentQueue<(string, object)> Sent = new ConcurrentQueue<(string, object)>();
            public IHubClient Inner;
            public void SetupProxy(string url) { }
            /// <summary>
            /// Records first and forwards second. Without Inner it returns a completed task, so
            /// tests need no hub.
            /// </summary>
            public Task Send<T>(string method, T data) { Sent.Enqueue((method, data)); return Inner?.Send(method, data) ?? Task.CompletedTask; }
            public Task StartConnection() => Task.CompletedTask;
            public bool IsDisconnected() => false;
            public void On(string method, Action<byte[]> action) { }
            public void On<T>(string method, Action<T> handler) { }
        }

        [Fact]
        public async Task ConfigStateUpdatesDeviceAndPushesOnlyChanges()
        {
            var hub = new RecordingHub();
            var device = new List<(int, int)>();
            // The state starts at 1. The callback logs (next, current) and succeeds only below 10.
            var state = new ConfigState<int>(1, ModelId.Brightness, (next, current) =>
            {
                device.Add((next, current));
                return Task.FromResult(next < 10 ? CommandResponse.Succeeded() : CommandResponse.Failed("too bright"));
            }, hub);

            // Update(5) calls the device with (5, 1) and pushes. The second Update(5) matches the
            // state, so there is no device call and no push. Update(11) calls with (11, 5), fails
            // and leaves the state at 5, so there is one push in all.
            Assert.True((await state.Update(5)).WorkDone);
            Assert.False((await state.Update(5)).WorkDone);
            Assert.False((await state.Update(11)).Success);

            Assert.Equal(new[] { (5, 1), (11, 5) }, device);
            Assert.Equal(5, state.State);
            var (method, data) = Assert.Single(hub.Sent);
            Assert.Equal("UpdateConfiguration", method);
            Assert.Equal(5, ((Dictionary<string, int>)data)["Brightness"]);
        }

        [Fact]
        public async Task PersistentStorageSavesAndLoadsModels()
        {
            Directory.CreateDirectory("/apps/settings");
            var wifi = new Wifi { WifiMode = true, ApName = "deck", ApPassword = "pw" };

            await PersistentStorage.UpdateWiFi(wifi);
            await PersistentStorage.UpdateSerial(Port.COM2, Protocol.RS422);

            // GetWiFi and GetSerial take a default. COM3 was never saved, so its RS232 default
            // comes back.
            Assert.Equal("deck", (await PersistentStorage.GetWiFi(new Wifi())).ApName);
            Assert.Equal(Protocol.RS422, await PersistentStorage.GetSerial(Port.COM2, Protocol.RS232));
            Assert.Equal(Protocol.RS232, await PersistentStorage.GetSerial(Port.COM3, Protocol.RS232));
        }
    }
}
