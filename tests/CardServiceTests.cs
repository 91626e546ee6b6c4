using System;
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
                HubUrls = new HubUrls { Position = hub, Gnss = hub, Corrections = hub, LBand = hub, Ins = hub, Interference = hub, Notification = hub },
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

            Assert.Empty(card.Receiver.Settings);
            Thread.Sleep(500);
            var errors = card.Ask<ErrorStatus>(MessageType.GetErrorStatus);
            Assert.Equal("00040000", errors.ErrorCode);
            Assert.Equal(StatusType.WARRNING_ERROR, errors.Errors.Single(e => e.Error == ErrorEnum.ALMANAC_UNKNOWN).Status);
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
