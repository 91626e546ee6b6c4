/*
 * Tests the radio service that CalraNo.Program.Start runs, against a PcadlRadio on port 3150.
 * Queries go over the broker to PCADLQueue. A SignalR client connected to the UI host's mfinfo hub
 * collects the UhfInfo statuses that the service pushes. The class belongs to the "UI" test
 * collection, like SystemsServiceTests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Models;
using Xunit;

namespace Tests
{
    [Collection("UI")]
    public class PcadlServiceTests
    {
        private static T Ask<T>(IRabbitMessageQueue client, MessageDirection direction, MessageType type, object data = null) =>
            client.SendAsync<T, Message>(new Message(direction, type, data), "PCADLQueue", "PCADLExchange", TimeSpan.FromSeconds(30)).Result;

        [Fact]
        public void RadioIsTunedReadResetAndReportedToTheHub()
        {
            using var radio = new PcadlRadio.PcadlRadio(3150);
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Configuration:HostAddress"] = "127.0.0.1", ["Configuration:CtrlPort"] = "3150", ["Configuration:UpdateRate"] = "1",
                ["Configuration:MessageBrokerHost"] = "localhost", ["HubUrls:MfInfo"] = UIHost.Url + "/api/status/mfinfo",
            }).Build();
            var browser = new HubClient<UHFStatus>(NullLogger<UHFStatus>.Instance);
            var statuses = new BlockingCollection<UHFStatus>();
            browser.SetupProxy(UIHost.Url + "/api/status/mfinfo");
            // The handler is set and the connection is started before the service starts, so
            // pushes arriving once it runs reach statuses.
            browser.On<UHFStatus>("UhfInfo", statuses.Add);
            browser.StartConnection().Wait();
            using var service = CalraNo.Program.Start(config);
            using var client = new MessageQueue.MessageQueue("PcadlTest", SharedLibrariesTests.Broker());

            Assert.True(Ask<CommandResponse>(client, MessageDirection.WRITE, MessageType.UHF_TUNE_GET, 3).Success);
            // Channel 12 is refused. The read below lists 8 channels, with channel 3 at index 2,
            // so numbering starts at 1.
            Assert.False(Ask<CommandResponse>(client, MessageDirection.WRITE, MessageType.UHF_TUNE_GET, 12).Success);

            Assert.Equal(3, Ask<int>(client, MessageDirection.READ, MessageType.UHF_TUNE_GET));
            Assert.Equal(3, radio.Saved.Channel);
            var channels = Ask<List<UHFChannel>>(client, MessageDirection.READ, MessageType.UHF_CHANNEL_GET);
            Assert.Equal(8, channels.Count);
            Assert.Equal(new UHFChannel(3, 450375000), channels[2]);
            var parameters = Ask<UHFParameters>(client, MessageDirection.READ, MessageType.UHF_PARAMETERS_GET);
            Assert.Equal((UHFProtocol.SATEL, false, 9600, 12500), (parameters.Protocol, parameters.FEC, parameters.Rate, parameters.Bandwidth));

            UHFStatus status;
            // Skips statuses until one has strength -73. Each take allows 10 s, and a timeout
            // fails the assert.
            do Assert.True(statuses.TryTake(out status, 10000));
            while (status.Strength != -73);
            // Here GetMOXAInstalled answers with an int, 1, where the serial-port service answers
            // with a bool.
            Assert.Equal(1, Ask<int>(client, MessageDirection.Request, MessageType.GetMOXAInstalled));
            Assert.True(Ask<CommandResponse>(client, MessageDirection.WRITE, MessageType.HW_INSTALLSTATE_SET, 2).Success);
            Assert.Equal(2, Ask<int>(client, MessageDirection.READ, MessageType.HW_INSTALLSTATE_GET));

            // LinuxFReset returns the radio to channel 1.
            Assert.True(Ask<CommandResponse>(client, MessageDirection.Command, MessageType.LinuxFReset).Success);
            Assert.Equal(1, radio.Saved.Channel);
            browser.Dispose();
        }
    }
}
