/*
 * Tests the UI web service end to end: UIHost starts it in-process on a local port, and tests call
 * it over HTTP or SignalR. Responder queues, registered on the broker under service names, record
 * the messages the service forwards and return fixed replies. Each test checks both what reached
 * the named queue (type, direction and payload) and the status or body the service made of the
 * reply. The "UI" collection gives the whole test class one UIHost, so the service starts once and
 * its queue keeps a single consumer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The UI service as Program builds it, on a test port, serving the placeholder front end.
    /// </summary>
    public sealed class UIHost : IDisposable
    {
        /// <summary>
        /// Fixed address: the HttpClient base address and every hub URL in the tests are built from
        /// it, so the port must be free when the fixture starts.
        /// </summary>
        public const string Url = "http://127.0.0.1:5080";
        /// <summary>
        /// Computed once, when the type is first used, by walking up from the test output
        /// directory.
        /// </summary>
        public static readonly string Root = FindRoot();
        private readonly IWebHost host;
        /// <summary>
        /// With BaseAddress set, tests pass relative paths such as "/api/gnss/elevation"; the 60
        /// second timeout bounds calls whose reply from a Responder never comes.
        /// </summary>
        public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromSeconds(60) };

        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            // TrimEnd is needed because Path.GetDirectoryName("/a/b/") returns "/a/b", which would
            // loop forever; trimming first makes it return "/a".
            while (!File.Exists(Path.Combine(dir, "GnssUnit.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public UIHost()
        {
            // Uses the service's own builder so routes and hubs match the real program, then
            // overrides the URL and two settings. The in-memory source is added last, so its keys
            // win over appsettings values, and WebUI points at the stub front end that
            // DeepLinksServeTheFrontEnd compares against.
            host = UIService.Program.CreateWebHostBuilder(new string[0])
                .UseUrls(Url)
                .ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["Configuration:WebUI"] = Path.Combine(Root, "stubs/webui"),
                    // The test output holds the appsettings.json of one of the programs it references.
                    ["Configuration:MessageBrokerHost"] = "localhost",
                }))
                .Build();
            // Start returns once the server is listening, so tests can send requests as soon as
            // the fixture exists.
            host.Start();
        }

        /// <summary>
        /// Runs when xUnit disposes the collection fixture, after every test in the "UI"
        /// collection.
        /// </summary>
        public void Dispose() => host.Dispose();
    }

    /// <summary>
    /// A service queue on the broker that records what arrives and answers with a fixed reply.
    /// </summary>
    public sealed class Responder : IDisposable
    {
        private readonly MessageQueue.MessageQueue queue;
        /// <summary>
        /// A blocking collection lets a test wait, with a timeout, for messages that the queue's
        /// handler adds on another thread.
        /// </summary>
        public readonly BlockingCollection<Message> Received = new BlockingCollection<Message>();

        public Responder(string name, Func<Message, object> answer)
        {
            queue = new MessageQueue.MessageQueue(name, SharedLibrariesTests.Broker());
            // Every message is recorded before answer runs, and answer's result is returned for
            // every message, whatever expectsReply says.
            queue.onMessage += (body, expectsReply) =>
            {
                var message = new Message(body);
                Received.Add(message);
                return answer(message);
            };
        }

        /// <summary>
        /// The next message of this type; others left on the queue by earlier runs are skipped.
        /// </summary>
        public Message Next(MessageType type)
        {
            Message message;
            // Each TryTake waits up to 10000 ms, and the assertion fails if nothing arrives.
            // Messages of other types are taken out and dropped, so if Received holds
            // [GetStartupStatus, UpdateSystemSw], Next(UpdateSystemSw) discards the first one.
            do Assert.True(Received.TryTake(out message, 10000), type + " did not arrive");
            while (message.Type != type);
            return message;
        }

        /// <summary>
        /// Tests hold Responders in using statements, so each queue is disposed when its test ends.
        /// </summary>
        public void Dispose() => queue.Dispose();
    }

    /// <summary>
    /// One UI host for every class that needs it: its queue "UI" must have a single consumer.
    /// </summary>
    [CollectionDefinition("UI")]
    public class UICollection : ICollectionFixture<UIHost> { }

    [Collection("UI")]
    public class UIServiceTests
    {
        private readonly UIHost ui;

        /// <summary>
        /// xUnit passes in the UIHost shared by the "UI" collection.
        /// </summary>
        public UIServiceTests(UIHost host) => ui = host;

        /// <summary>
        /// Serializes with System.Text.Json as a UTF-8 JSON body; Json(15) sends the text 15.
        /// </summary>
        private static StringContent Json(object value) => new StringContent(JsonSerializer.Serialize(value), Encoding.UTF8, "application/json");

        /// <summary>
        /// The cast requires Message.Data to be a JsonElement; its raw text is then deserialized
        /// into T, and the cast throws if Data is anything else.
        /// </summary>
        private static T Payload<T>(Message message) => JsonSerializer.Deserialize<T>(((JsonElement)message.Data).GetRawText());

        [Fact]
        public async Task ComReadReturnsTheCardsReply()
        {
            // Replies 2 to every message; the endpoint is expected to pass that reply through as
            // the body "2".
            using var card = new Responder("OEM7700", m => 2);

            var response = await ui.Http.GetAsync("/api/com/nmea/talker");

            // Waiting for the request after the response is fine, because Received already holds
            // it.
            var request = card.Next(MessageType.GetNmeaTalker);
            Assert.Equal(MessageDirection.Request, request.Direction);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("2", await response.Content.ReadAsStringAsync());

            // An expansion card port is that port's entry of the Moxa list.
            using var moxa = new Responder("Moxa", m => new List<SerialPort> { new SerialPort { Port = Port.ICOM1, Baudrate = 9600 }, new SerialPort { Port = Port.ICOM2, Baudrate = 19200 } });
            // The list holds two ports, and the response must be the ICOM2 entry with 19200 baud.
            var port = Newtonsoft.Json.JsonConvert.DeserializeObject<SerialPort>(await ui.Http.GetStringAsync("/api/com/serial/" + (int)Port.ICOM2));
            Assert.Equal((Port.ICOM2, 19200u), (port.Port, port.Baudrate));
        }

        [Fact]
        public async Task CorrectionsTuneUpToDateIsAcceptedAndLicenceIsRefused()
        {
            // Answers MF_TUNE_GET with an up-to-date response and any other message with 1.
            using var beacon = new Responder("SBX4", m => m.Type == MessageType.MF_TUNE_GET ? CommandResponse.UpToDate() : 1);
            // The Router queue answers through Router.Program.Answer, fed the message serialized
            // to UTF-8 JSON bytes.
            using var router = new Responder("Router", m => Router.Program.Answer(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(m))));

            var tune = await ui.Http.PostAsync("/api/corrections/mf/tune", Json(new MfTuning(300.5)));
            var request = beacon.Next(MessageType.MF_TUNE_GET);
            Assert.Equal(MessageDirection.WRITE, request.Direction);
            Assert.Equal(300.5, Payload<MfTuning>(request).Frequency);
            // An up-to-date reply to the tune write is expected to surface as 202 Accepted.
            Assert.Equal(HttpStatusCode.Accepted, tune.StatusCode);

            var installed = await ui.Http.GetStringAsync("/api/corrections/mf/installed");
            // The installed query is expected to reach Router as HW_INSTALLSTATE_GET carrying
            // MARINE7000_LICENSE, and its reply 1 becomes the body.
            Assert.Equal(ModelId.MARINE7000_LICENSE, Payload<ModelId>(router.Next(MessageType.HW_INSTALLSTATE_GET)));
            Assert.Equal("1", installed);
        }

        [Fact]
        public async Task UhfChannelIsOneEntryAndARefusedInstallStateIsReported()
        {
            using var card = new Responder("OEM7700", m => CommandResponse.Succeeded());
            // Answers UHF_CHANNEL_GET with a two-entry list and every other message with a
            // failure.
            using var radio = new Responder("PCADL", m => m.Type == MessageType.UHF_CHANNEL_GET
                ? new List<UHFChannel> { new UHFChannel { Channel = 1, Frequency = 450000 }, new UHFChannel { Channel = 3, Frequency = 460000 } }
                : CommandResponse.Failed("radio write failed"));

            var channel = Newtonsoft.Json.JsonConvert.DeserializeObject<UHFChannel>(await ui.Http.GetStringAsync("/api/corrections/uhf/channel/3"));
            // Channel 3 is the second of two entries, so the lookup matches on the Channel value
            // rather than on list position.
            Assert.Equal((3, 460000), (channel.Channel, channel.Frequency));

            var response = await ui.Http.PostAsync("/api/corrections/uhf/status", Json(true));
            // Posting true is expected to send HW_INSTALLSTATE_SET with payload 2 to PCADL.
            Assert.Equal(2, Payload<int>(radio.Next(MessageType.HW_INSTALLSTATE_SET)));
            Assert.Equal((HttpStatusCode)502, response.StatusCode);
            // A failed reply maps to 502, with the failure text in the body.
            Assert.Contains("radio write failed", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task GnssFailedSetIsBadGatewayAndBadInputNeverSent()
        {
            using var card = new Responder("OEM7700", m => CommandResponse.Failed("receiver refused"));

            // If 91 had been forwarded, Next would return it first and the payload check for 15
            // would fail, so this also proves the rejected value is never sent.
            Assert.Equal(HttpStatusCode.BadRequest, (await ui.Http.PostAsync("/api/gnss/elevation", Json(91))).StatusCode);
            var response = await ui.Http.PostAsync("/api/gnss/elevation", Json(15));

            var request = card.Next(MessageType.AngleCutOff);
            Assert.Equal(15, Payload<int>(request));
            Assert.Equal((HttpStatusCode)502, response.StatusCode);
            Assert.Contains("receiver refused", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task InsSetSucceeds()
        {
            using var card = new Responder("OEM7700", m => CommandResponse.Succeeded());

            var response = await ui.Http.PostAsync("/api/ins/heave/filter", Json(7));

            var request = card.Next(MessageType.GetIns_HeaveFilter);
            // The heave filter set goes to the card with direction Set and the value 7 as payload.
            Assert.Equal((MessageDirection.Set, 7), (request.Direction, Payload<int>(request)));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public async Task PositionPppGoesToTheNamedCard()
        {
            // The primary card fails every request, so a request sent to the wrong card could not
            // produce 200.
            using var primary = new Responder("OEM7700", m => CommandResponse.Failed("wrong card"));
            using var secondary = new Responder("OEM7600_1", m => CommandResponse.Succeeded());

            var response = await ui.Http.PostAsync("/api/position/ppp", Json(new PPPModeStruct { Mode = PPPMode.ULTRA, CardType = CardType.OEM7600_1 }));

            Assert.Equal(PPPMode.ULTRA, Payload<PPPMode>(secondary.Next(MessageType.Set_PPPMode)));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Checks the messages the primary card has received so far.
            Assert.DoesNotContain(primary.Received, m => m.Type == MessageType.Set_PPPMode);
        }

        [Fact]
        public async Task SystemBrightnessIsCommandedToSystems()
        {
            // Fails only UpdateSystemSw and succeeds for everything else.
            using var systems = new Responder("Systems", m => m.Type == MessageType.UpdateSystemSw ? CommandResponse.Failed("no such file") : CommandResponse.Succeeded());

            // As with elevation, the rejected 10 must not reach Systems, or Next would return it
            // before 4.
            Assert.Equal(HttpStatusCode.BadRequest, (await ui.Http.PostAsync("/api/system/brightness", Json(10))).StatusCode);
            var response = await ui.Http.PostAsync("/api/system/brightness", Json(4));

            var request = systems.Next(MessageType.GetBrightness);
            Assert.Equal((MessageDirection.Command, 4), (request.Direction, Payload<int>(request)));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            // An update Systems refuses is reported as refused.
            var update = await ui.Http.PostAsync("/api/system/update/systemsw", Json("/apps/software/LD900_1.2.3.zip"));
            // The path from the JSON body is passed on unchanged as the payload.
            Assert.Equal("/apps/software/LD900_1.2.3.zip", Payload<string>(systems.Next(MessageType.UpdateSystemSw)));
            Assert.Equal((HttpStatusCode)502, update.StatusCode);
        }

        [Fact]
        public async Task UploadedUpdateIsSavedInTheNamedSubDirectoryAndHandedToSystems()
        {
            using var systems = new Responder("Systems", m => CommandResponse.Succeeded());
            // Multipart form: the subDirectory field "upload" and the file part named
            // LD900_1.2.3.zip.
            using var form = new MultipartFormDataContent
            {
                { new StringContent("upload"), "subDirectory" },
                { new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", "LD900_1.2.3.zip" },
            };

            var response = await ui.Http.PostAsync("/api/system/update/systemsw", form);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes("/apps/software/upload/LD900_1.2.3.zip"));
            // The file lands in the named subdirectory, but Systems receives the parent
            // /apps/software.
            Assert.Equal("/apps/software", Payload<string>(systems.Next(MessageType.UpdateSystemSw)));
            // Removed so the next run starts without the file; it stays behind if an assertion
            // above fails.
            Directory.Delete("/apps/software/upload", true);
        }

        [Fact]
        public async Task HubsRelayUpdatesOnceSystemsReportsStartup()
        {
            // Replies to every message with a complete startup status.
            using var systems = new Responder("Systems", m => new UIService.StartupStatus { Complete = true, Message = "ready", Progress = 100 });
            // Two connections to the notify hub: browser listens for Notification, and service
            // sends.
            var browser = new HubClient<UIServiceTests>(NullLogger<UIServiceTests>.Instance);
            var service = new HubClient<UIServiceTests>(NullLogger<UIServiceTests>.Instance);
            var notifications = new BlockingCollection<string>();
            var mfInfo = new BlockingCollection<MfInfo>();
            browser.SetupProxy(UIHost.Url + "/api/notify");
            browser.On<JsonElement>("Notification", e => notifications.Add(e.GetRawText()));
            await browser.StartConnection();
            service.SetupProxy(UIHost.Url + "/api/notify");
            await service.StartConnection();

            // The assertions below expect Systems to receive GetStartupStatus and the browser to
            // get the dictionary relayed as Notification.
            await service.Send("UpdateConfiguration", new Dictionary<string, int> { ["StartupStatus"] = 1 });

            systems.Next(MessageType.GetStartupStatus);
            Assert.True(notifications.TryTake(out var update, 10000));
            // Compares the raw JSON text exactly, so property names and spacing must match.
            Assert.Equal("{\"StartupStatus\":1}", update);

            // Same pattern on the mfinfo hub: UpdateMfInfo sent by one client should reach the
            // other as MfInfo.
            var mfBrowser = new HubClient<UIServiceTests>(NullLogger<UIServiceTests>.Instance);
            mfBrowser.SetupProxy(UIHost.Url + "/api/status/mfinfo");
            mfBrowser.On<MfInfo>("MfInfo", mfInfo.Add);
            await mfBrowser.StartConnection();
            var mfService = new HubClient<UIServiceTests>(NullLogger<UIServiceTests>.Instance);
            mfService.SetupProxy(UIHost.Url + "/api/status/mfinfo");
            await mfService.StartConnection();
            await mfService.Send("UpdateMfInfo", new MfInfo { BeaconID = 411 });
            Assert.True(mfInfo.TryTake(out var info, 10000));
            Assert.Equal(411, info.BeaconID);
            // Clients are disposed only when every assertion passes.
            foreach (var client in new[] { browser, service, mfBrowser, mfService })
                client.Dispose();
        }

        [Fact]
        public async Task DeepLinksServeTheFrontEnd()
        {
            // A front-end route with no matching file is expected to serve the stub index.html
            // unchanged.
            var page = await ui.Http.GetStringAsync("/corrections/mf");

            Assert.Equal(File.ReadAllText(Path.Combine(UIHost.Root, "stubs/webui/index.html")), page);
        }
    }
}
