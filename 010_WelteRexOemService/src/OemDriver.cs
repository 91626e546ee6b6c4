using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.Extensions.Logging;
using Models;
using WelteRex;
using WelteRexOemService.Utils;
using Version = WelteRex.Messages.Version;
using MessageType = MessageQueue.MessageType;

namespace WelteRexOemService
{
    /// <summary>
    /// Bridges one receiver card and the message queue: it keeps the card's reported state, answers
    /// the card's requests and pushes the state to the hubs.
    /// </summary>
    public class OemDriver : IDisposable
    {
        private readonly CardType _cardType;
        private readonly GenericConfiguration _config;
        private readonly ILogger _logger;
        private readonly IRabbitMessageQueue _messageQueue;
        private readonly IHubClient[] _hubClients;
        private readonly SocketClient ctrlClient;
        private readonly SocketClient dataClient;
        private readonly WelteRexMessageManager manager;
        private readonly WelteRexMessageManager dataManager;
        private readonly MessageSender sender;
        private readonly ConfigState<RxInfo> rxInfo;
        private readonly ConfigState<ReceiverModel> receiverModel;
        private readonly ConfigState<ErrorStatus> errorStatus;
        private string luaVersion = string.Empty;
        private bool ready;

        public OemDriver(CardType cardType, GenericConfiguration config, ILogger logger, ILogger<DateTime> timeLogger, IRabbitMessageQueue messageQueue,
            IHubClient positionHubClient, IHubClient gnssHubClient, IHubClient correctionsHubClient, IHubClient lbandHubClient,
            IHubClient insHubClient, IHubClient interferenceClient, IHubClient notificationHubClient)
        {
            _cardType = cardType;
            _config = config;
            _logger = logger;
            _messageQueue = messageQueue;

            var urls = config.HubUrls;
            _hubClients = new[] { positionHubClient, gnssHubClient, correctionsHubClient, lbandHubClient, insHubClient, interferenceClient, notificationHubClient };
            var hubUrls = new[] { urls.Position, urls.Gnss, urls.Corrections, urls.LBand, urls.Ins, urls.Interference, urls.Notification };
            for (int i = 0; i < _hubClients.Length; i++)
            {
                _hubClients[i].SetupProxy(hubUrls[i]);
                var client = _hubClients[i];
                Task.Run(() => client.StartConnection());
            }

            // The receiver reports these; they are pushed to the notification hub as they change.
            rxInfo = new ConfigState<RxInfo>(new RxInfo(), ModelId.RxInfo, ReadOnly, notificationHubClient);
            receiverModel = new ConfigState<ReceiverModel>(new ReceiverModel { RxIdentifier = cardType.ToString() }, ModelId.ReceiverModel, ReadOnly, notificationHubClient);
            errorStatus = new ConfigState<ErrorStatus>(new ErrorStatus(), ModelId.ErrorStatus, ReadOnly, notificationHubClient);

            var receiver = config.Configuration;
            ctrlClient = new SocketClient(receiver.HostAddress, receiver.CtrlPort);
            dataClient = new SocketClient(receiver.HostAddress, receiver.DataPort);
            manager = new WelteRexMessageManager(ctrlClient, receiver.CtrlRspPort);
            dataManager = new WelteRexMessageManager(dataClient, receiver.DataRspPort);
            sender = new MessageSender(manager, logger);
            dataManager.OnMessage += OnMessage;
            dataClient.onConnect += () => Task.Run(ReadConfiguration);
            ctrlClient.connect();
            dataClient.connect();

            _messageQueue.onMessage += MessageQueue_onMessage;
        }

        private static Task<CommandResponse> ReadOnly<T>(T next, T current) => throw new NotSupportedException();

        /// <summary>
        /// Waits for the receiver, tells Systems the card is ready, then asks for the logs its state
        /// is read from on the data connection.
        /// </summary>
        private async Task ReadConfiguration()
        {
            if (!await sender.WaitForAlive())
            {
                _logger?.LogError($"Receiver {_cardType} does not answer");
                return;
            }
            await RequestLogs();
            if (!ready)
            {
                ready = true;
                _messageQueue.SendMessage(new ServiceReady(_cardType.ToString()), QueueAddress.SystemsQ, QueueAddress.SystemsEx);
            }
        }

        private async Task RequestLogs()
        {
            var port = _config.Configuration.DataRspPort;
            foreach (var log in new[] { "VERSIONB ONCE", "LORLERIXINFOB ONCE", "RXSTATUSB ONCE" })
                await sender.SendLogMessage($"LOG {port} {log}");
        }

        private void OnMessage(NBFMessage message)
        {
            try
            {
                switch (message.messageID)
                {
                    case MessageID.Version:
                        Update(new Version(message));
                        break;
                    case MessageID.LorlerixInfo:
                        Update(new WelteRex.Messages.LorlerixInfo(message));
                        break;
                    case MessageID.RxStatus:
                        Update(new WelteRex.Messages.RxStatus(message));
                        break;
                }
            }
            catch (Exception e)
            {
                _logger?.LogError($"Could not read {message.messageID}: {e.Message}");
            }
        }

        private void Update(Version version)
        {
            var card = version.Get(Version.Type.GPSCARD);
            if (card == null)
                return;
            luaVersion = version.Get(Version.Type.DBLUASCRIPTS)?.firmwareVersion ?? string.Empty;
            var info = MessageExtensions.GetModelInfo(card.Value.model);
            receiverModel.Force(new ReceiverModel
            {
                RxIdentifier = _cardType.ToString(),
                RxModel = card.Value.model,
                RxVersion = card.Value.firmwareVersion,
                RxLuaScript = luaVersion,
                RxPSN = card.Value.serialNumber,
                SpanModel = info.Span,
                LbandOnly = info.LBand,
                HeadingModel = info.Heading,
            });
            rxInfo.Force(new RxInfo(rxInfo.State) { SpanModel = info.Span, LbandOnly = info.LBand, HeadingModel = info.Heading });
        }

        private void Update(WelteRex.Messages.LorlerixInfo info)
        {
            rxInfo.Force(new RxInfo(rxInfo.State)
            {
                SerialNumber = info.serialNumber,
                OpMode = (RxOperatingMode)(int)info.operatingMode,
                Subscriptions = info.services.Select(s => s.ToString()).ToList(),
            });
        }

        /// <summary>
        /// Each error is a bit of the receiver status word.
        /// </summary>
        private void Update(WelteRex.Messages.RxStatus status)
        {
            var word = status.RxStatuses.Count > 0 ? status.RxStatuses[0].Status : 0;
            var next = new ErrorStatus { ErrorCode = $"{word:X8}" };
            var bits = new[] { 1, 7, 8, 11, 12, 14, 15, 18, 20 };
            for (int i = 0; i < next.Errors.Count; i++)
            {
                var error = next.Errors[i];
                error.Status = (word & (1u << bits[i])) != 0 ? StatusType.WARRNING_ERROR : StatusType.OK;
                next.Errors[i] = error;
            }
            errorStatus.Force(next);
        }

        private async Task<CommandResponse> FactoryReset()
        {
            var response = await sender.SendMessage("FRESET", 10000, false);
            if (response.Success)
                await RequestLogs();
            return response;
        }

        private async Task<CommandResponse> SetAuthCode(string code)
        {
            var response = await sender.SendMessage($"AUTH ADD {code}", 10000, false);
            if (response.Success)
                await RequestLogs();
            return response;
        }

        /// <summary>
        /// Returns the reply to a request; every request gets one, a failed CommandResponse when this
        /// card does not handle it.
        /// </summary>
        private object MessageQueue_onMessage(byte[] message, bool requiresResponse)
        {
            try
            {
                var request = new Message(message);
                switch (request.Type)
                {
                    case MessageType.WelteRexInfoRequest:
                    case MessageType.GetRxInfo:
                        return rxInfo.State;
                    case MessageType.GetOemInformation:
                        return receiverModel.State;
                    case MessageType.UrlGetVersion:
                        var model = receiverModel.State;
                        return new RxVersionModel(_cardType.ToString(), model.RxModel, model.RxVersion, luaVersion);
                    case MessageType.GetErrorStatus:
                        return errorStatus.State;
                    case MessageType.LorleRixGetIsAlive:
                        return sender.WaitForAlive().Result;
                    case MessageType.GetSercomActive:
                    case MessageType.Get_Secondary_Position_Status:
                        return MessageExtensions.GetModelInfo(receiverModel.State.RxModel).SecPos;
                    case MessageType.AuthCode when request.Direction == MessageDirection.Set:
                        return SetAuthCode(request.Data.Convert<string>()).Result;
                    case MessageType.NovaAtelFReset:
                    case MessageType.WelteRexInfoResponse:
                    case MessageType.EnterManufactureMode:
                        return FactoryReset().Result;
                }
                return CommandResponse.Failed($"{request.Type} ({request.Direction}) is not handled by {_cardType}");
            }
            catch (Exception e)
            {
                _logger?.LogError($"{e}");
                return CommandResponse.Failed(e.Message);
            }
        }

        public void Dispose()
        {
            _messageQueue.onMessage -= MessageQueue_onMessage;
            manager.Dispose();
            dataManager.Dispose();
            ctrlClient.Dispose();
            dataClient.Dispose();
            foreach (var client in _hubClients.OfType<IDisposable>())
                client.Dispose();
        }
    }
}
