using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Models;
using WelteRexReceiver;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One card service (OEM7600_1) as Program wires it, against the receiver stand-in on loopback.
    /// </summary>
    public sealed class CardService : IDisposable
    {
        public readonly Receiver Receiver = new Receiver("DDNRZNTBN", 77);
        public readonly Responder Systems = new Responder("Systems", m => null);
        public readonly MessageQueue.MessageQueue Client = new MessageQueue.MessageQueue("CardTest", SharedLibrariesTests.Broker());
        private readonly MessageQueue.MessageQueue queue = new MessageQueue.MessageQueue("OEM7600_1", SharedLibrariesTests.Broker());
        private readonly WelteRexOemService.WelteRexOemService service;

        public CardService()
        {
            Receiver.Listen(3101, "ICOM1");
            Receiver.Listen(3102, "ICOM2");
            var hub = UIHost.Url + "/api/notify";
            var config = new GenericConfiguration
            {
                Version = "test",
                Configuration = new Configuration { DeviceType = "OEM7600_1", HostAddress = "127.0.0.1", CtrlPort = 3101, CtrlRspPort = "ICOM1", DataPort = 3102, DataRspPort = "ICOM2" },
                HubUrls = new HubUrls { Position = UIHost.Url + "/api/status/position", Gnss = UIHost.Url + "/api/status/gnss", Corrections = hub, LBand = hub, Ins = hub, Interference = hub, Notification = hub },
            };
            IHubClient Hub() => new HubClient<WelteRexOemService.WelteRexOemService>(null);
            service = new WelteRexOemService.WelteRexOemService(NullLogger<WelteRexOemService.WelteRexOemService>.Instance, null, queue,
                Options.Create(config), Hub(), Hub(), Hub(), Hub(), Hub(), Hub(), Hub());
            service.StartAsync(CancellationToken.None).Wait();
            Systems.Next(MessageType.ServiceReady);
        }

        public T Ask<T>(MessageType type, MessageDirection direction = MessageDirection.Request, object data = null) =>
            Client.SendAsync<T, Message>(new Message(direction, type, data), "OEM7600_1Queue", "OEM7600_1Exchange", TimeSpan.FromSeconds(30)).Result;

        public void Dispose()
        {
            service.StopAsync(CancellationToken.None).Wait();
            queue.Dispose();
            Client.Dispose();
            Systems.Dispose();
            Receiver.Dispose();
        }
    }

    [Collection("UI")]
    public class CardServiceTests : IClassFixture<CardService>
    {
        private readonly CardService card;

        public CardServiceTests(CardService service) => card = service;

        [Fact]
        public void ReceiverInformationComesFromTheReceiver()
        {
            var model = card.Ask<ReceiverModel>(MessageType.GetOemInformation);
            Assert.Equal(("OEM7600_1", card.Receiver.Model, "77"), (model.RxIdentifier, model.RxModel, model.RxPSN));
            Assert.True(model.HeadingModel);
            Assert.Equal(77u, card.Ask<RxInfo>(MessageType.GetRxInfo).SerialNumber);
            Assert.Equal(card.Receiver.Model == "DDNRZNTBN", card.Ask<bool>(MessageType.GetSercomActive));
            Assert.True(card.Ask<bool>(MessageType.LorleRixGetIsAlive));
            Assert.Equal(card.Receiver.Model, card.Ask<RxVersionModel>(MessageType.UrlGetVersion).RxModel);
        }

        [Fact]
        public void AuthCodeIsAppliedOrRefusedByTheReceiver()
        {
            Assert.False(card.Ask<CommandResponse>(MessageType.AuthCode, MessageDirection.Set, "BADCODE").Success);

            Assert.True(card.Ask<CommandResponse>(MessageType.AuthCode, MessageDirection.Set, "A1B2C3,D4E5F6,G7H8J9,K1L2M3,DDNRNNTBN").Success);

            Thread.Sleep(500);
            Assert.Equal("DDNRNNTBN", card.Ask<ReceiverModel>(MessageType.GetOemInformation).RxModel);
            Assert.Contains("Ultra", card.Ask<RxInfo>(MessageType.WelteRexInfoRequest).Subscriptions);
            Assert.False(card.Ask<bool>(MessageType.Get_Secondary_Position_Status));
        }

        [Fact]
        public void FactoryResetClearsTheReceiverAndReportsItsAlmanacLost()
        {
            Assert.Null(card.Receiver.Handle("ELEVATIONCUTOFF ALL 10", "ICOM1"));
            Assert.Equal(StatusType.OK, card.Ask<ErrorStatus>(MessageType.GetErrorStatus).Errors.Single(e => e.Error == ErrorEnum.ALMANAC_UNKNOWN).Status);

            Assert.True(card.Ask<CommandResponse>(MessageType.WelteRexInfoResponse, MessageDirection.Response, false).Success);

            Assert.Equal("ELEVATIONCUTOFF ALL 5", card.Receiver.Settings["ELEVATIONCUTOFF"]);
            Thread.Sleep(500);
            var errors = card.Ask<ErrorStatus>(MessageType.GetErrorStatus);
            Assert.Equal("00040000", errors.ErrorCode);
            Assert.Equal(StatusType.WARRNING_ERROR, errors.Errors.Single(e => e.Error == ErrorEnum.ALMANAC_UNKNOWN).Status);
        }

        [Fact]
        public void SettingsAreReadBackFromTheReceiversConfiguration()
        {
            Assert.True(card.Ask<CommandResponse>(MessageType.PpsControl, MessageDirection.Set, new Pps(PPSPolarity.NEGATIVE, 250)).Success);
            Assert.True(card.Ask<CommandResponse>(MessageType.Set_HeadingOffset, MessageDirection.Set, 12.5).Success);
            Assert.True(card.Ask<CommandResponse>(MessageType.GetPtpMode, MessageDirection.Response, true).Success);

            var pps = card.Ask<Pps>(MessageType.PpsControl);
            Assert.Equal((PPSControl.ENABLE, PPSPolarity.NEGATIVE, 250), (pps.Control, pps.Polarity, pps.PulseWidth));
            Assert.Equal(12.5, card.Ask<double>(MessageType.Set_HeadingOffset));
            Assert.True(card.Ask<bool>(MessageType.GetPtpMode));
            Assert.Equal(0, card.Ask<int>(MessageType.GetPtpStatus));
            Assert.False(card.Ask<CommandResponse>(MessageType.PpsControl, MessageDirection.Set, new Pps { PulseWidth = -5 }).Success);
        }

        [Fact]
        public void ASignalIsTrackedOnlyWhileItsConstellationIs()
        {
            var set = new TrackSignal { GPS = false, GPSL5_SBASL5 = true, GLONASS = true, GLOL3 = true };
            Assert.True(card.Ask<CommandResponse>(MessageType.TrackingSignal, MessageDirection.Set, set).Success);

            var signals = card.Ask<TrackSignal>(MessageType.TrackingSignal);
            Assert.Equal((false, false, true, true, false), (signals.GPS, signals.GPSL5_SBASL5, signals.GLONASS, signals.GLOL3, signals.GLOL2));
        }

        [Fact]
        public void HubsCarryTheReceiversPositionAndSatellites()
        {
            using var positionHub = new HubClient<Position>(null);
            using var gnssHub = new HubClient<Gnss>(null);
            var positions = new BlockingCollection<Position>();
            var satellites = new BlockingCollection<Gnss>();
            positionHub.SetupProxy(UIHost.Url + "/api/status/position");
            positionHub.On<Position>("SecPosition", positions.Add);
            gnssHub.SetupProxy(UIHost.Url + "/api/status/gnss");
            gnssHub.On<Gnss>("SecGnss", satellites.Add);
            positionHub.StartConnection().Wait();
            gnssHub.StartConnection().Wait();
            card.Receiver.Position = (-33.86, 151.21, 12.0);

            Position position;
            do Assert.True(positions.TryTake(out position, 5000)); while (position.Latitude != -33.86);
            Assert.Equal((151.21, 12.0, SolutionType.STANDARD), (position.Longitude, position.Height, position.SolType));
            Assert.InRange(position.UTCTime, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(1));
            Assert.True(satellites.TryTake(out var gnss, 5000));
            // Of BeiDou 17-22 only 19-22 are Phase 3.
            Assert.Equal((8, 8, 5, 4, 0), (gnss.GPS.NumberOfTrackedSats, gnss.GPS.NumberOfUsedSats, gnss.GAL.NumberOfTrackedSats, gnss.BDS.NumberOfUsedSats, gnss.GLO.NumberOfTrackedSats));
        }

        [Fact]
        public void UnhandledRequestStillGetsAFailedReply()
        {
            var reply = card.Ask<CommandResponse>(MessageType.GetUpgradeStatus);

            Assert.False(reply.Success);
            Assert.Contains("GetUpgradeStatus", reply.Message);
        }
    }
}
