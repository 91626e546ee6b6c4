/*
 * Exercises the beacon driver end to end over the message broker and SignalR hubs. Config builds
 * driver settings for a given control port, and Ask sends one request to a service's queue and
 * exchange, then blocks for the typed reply. The first test drives a simulated receiver through a
 * manual tune and a reset, checking queue replies, receiver status and hub broadcasts. The second
 * wires the driver to a loopback link that never answers, checking the failed reply and the
 * sentence that was written.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Hemisphere;
using HemisphereOemService;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.Extensions.Logging.Abstractions;
using Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests sharing an xUnit collection run one at a time, so these don't overlap with other tests
    /// using the same UI host.
    /// </summary>
    [Collection("UI")]
    public class BeaconServiceTests
    {
        /// <summary>
        /// Both hub URLs are built from UIHost.Url, where the tests' own hub clients also connect.
        /// </summary>
        private static GenericConfiguration Config(int port) => new GenericConfiguration
        {
            Configuration = new Configuration { DeviceType = "SBX4", HostAddress = "127.0.0.1", CtrlPort = port, UpdateRate = 1 },
            HubUrls = new HubUrls { MfInfo = UIHost.Url + "/api/status/mfinfo", Notification = UIHost.Url + "/api/notify" },
        };

        /// <summary>
        /// Routing names are derived from the service, e.g. "SBX4" gives "SBX4Queue" and
        /// "SBX4Exchange"; blocking on Result means each call can wait up to 30 seconds.
        /// </summary>
        private static T Ask<T>(IRabbitMessageQueue client, string service, MessageDirection direction, MessageType type, object data = null) =>
            client.SendAsync<T, Message>(new Message(direction, type, data), service + "Queue", service + "Exchange", TimeSpan.FromSeconds(30)).Result;

        [Fact]
        public void TuningFollowsTheReceiverAndReachesTheHubs()
        {
            // Replies null to every Systems message; the test uses it only to send ServiceReady.
            using var systems = new Responder("Systems", m => null);
            // Simulated receiver on port 3130, the same control port passed to Config below.
            using var receiver = new BeaconReceiver.BeaconReceiver(3130);
            using var client = new MessageQueue.MessageQueue("BeaconTest", SharedLibrariesTests.Broker());
            var config = Config(3130);
            // Wired as Program.cs wires it.
            using var messageQueue = new MessageQueue.MessageQueue("SBX4", SharedLibrariesTests.Broker());
            using var mfInfoHubClient = new HubClient<IHubClient>(NullLogger<IHubClient>.Instance);
            using var notificationService = new HubClient<IHubClient>(NullLogger<IHubClient>.Instance);
            using var socket = new SocketClient(config.Configuration.HostAddress, config.Configuration.CtrlPort);
            using var manager = new HemisphereMessageManager(socket);
            mfInfoHubClient.SetupProxy(config.HubUrls.MfInfo);
            notificationService.SetupProxy(config.HubUrls.Notification);
            new OemDriver(config, manager, messageQueue, mfInfoHubClient, notificationService, null);
            socket.connect();
            mfInfoHubClient.StartConnection().Wait();
            notificationService.StartConnection().Wait();
            // A separate hub client in the browser's place; every MfInfo broadcast is queued in
            // beacons for the asserts to take.
            var browser = new HubClient<IHubClient>(NullLogger<IHubClient>.Instance);
            var beacons = new BlockingCollection<MfInfo>();
            browser.SetupProxy(config.HubUrls.MfInfo);
            browser.On<MfInfo>("MfInfo", beacons.Add);
            browser.StartConnection().Wait();

            // After ServiceReady a broadcast must arrive within 10 seconds, reporting the
            // receiver's starting frequency 313.0 and beacon 411.
            systems.Next(MessageType.ServiceReady);
            Assert.True(beacons.TryTake(out var status, 10000));
            Assert.Equal((313.0, 411, true), (status.Frequency, status.BeaconID, status.Available));
            Assert.Equal(1, Ask<int>(client, "SBX4", MessageDirection.READ, MessageType.HW_INSTALLSTATE_GET));

            // MF_TUNE_GET serves both writing and reading a tuning; the direction selects which,
            // as the READ at the end shows.
            Assert.True(Ask<CommandResponse>(client, "SBX4", MessageDirection.WRITE, MessageType.MF_TUNE_GET, new MfTuning(300.5)).Success);

            // A successful tune shows in the receiver as 300.5 with mode letter M, which the queue
            // reports as "Manual".
            Assert.Contains("300.5,M", receiver.Status());
            Assert.Equal("Manual", Ask<string>(client, "SBX4", MessageDirection.READ, MessageType.MF_OPERATING_MODE_GET));
            Assert.Equal(300.5, Ask<double>(client, "SBX4", MessageDirection.READ, MessageType.MF_FREQUENCY_GET));
            // Broadcasts queued before the tune still carry 313.0. The pause lets a fresh one go
            // out, and the loop discards older ones until 300.5 arrives; if two seconds pass with
            // none, status keeps its last value and the next assert fails.
            Thread.Sleep(1500);
            while (beacons.TryTake(out status, 2000) && status.Frequency != 300.5) { }
            Assert.Equal((300.5, 384), (status.Frequency, status.BeaconID));

            // The reset returns the receiver to automatic tuning at 313.0, seen both through the
            // queue and in the receiver's own status.
            Assert.True(Ask<CommandResponse>(client, "SBX4", MessageDirection.Command, MessageType.LinuxFReset).Success);
            Assert.Equal("Auto", Ask<MfTuning>(client, "SBX4", MessageDirection.READ, MessageType.MF_TUNE_GET).OperatingMode);
            Assert.Contains("313.0,A", receiver.Status());
            // browser has no using declaration, so it is disposed here explicitly.
            browser.Dispose();
        }

        [Fact]
        public void SilentReceiverGivesAFailedReply()
        {
            // Nothing answers on this link, while link.Read returns what the manager wrote.
            using var link = new Loopback();
            using var manager = new HemisphereMessageManager(link.Client);
            using var client = new MessageQueue.MessageQueue("BeaconTest", SharedLibrariesTests.Broker());
            using var messageQueue = new MessageQueue.MessageQueue("SilentBeacon", SharedLibrariesTests.Broker());
            var hub = new HubClient<IHubClient>(NullLogger<IHubClient>.Instance);
            hub.SetupProxy(UIHost.Url + "/api/notify");
            // One unstarted hub client fills both hub roles, and port 0 goes unused because the
            // manager talks to the loopback.
            new OemDriver(Config(0), manager, messageQueue, hub, hub, null);

            // A host whose culture writes a decimal comma still sends the frequency with a point.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var reply = Ask<CommandResponse>(client, "SilentBeacon", MessageDirection.WRITE, MessageType.MF_TUNE_GET, new MfTuning(300.5));

                Assert.False(reply.Success);
                Assert.Equal("No response received", reply.Message);
                // Under de-DE, 300.5 would format as "300,5", so this checks the sentence keeps
                // the point.
                Assert.Contains("$GPMSK,300.5,M,,A", link.Read());
            }
            finally
            {
                // DefaultThreadCurrentCulture applies process-wide to threads without their own
                // culture, so it is reset even when an assert fails.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }
    }
}
