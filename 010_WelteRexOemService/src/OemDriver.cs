/*
 * Connects one receiver card to the message queue and the hubs over two sockets: commands leave on
 * the control connection through the MessageSender, and logs return on the data connection to
 * OnMessage. When the data connection opens, ReadConfiguration waits for the receiver, requests
 * its logs and announces the card once. Each arriving log completes any ReadLog waiting for its
 * ID, updates the cached solution, track status, RTK source or heave, and pushes a model to a hub.
 * Queue requests reach MessageQueue_onMessage: reads parse logs fetched with ReadLog, and writes
 * send commands and block on the reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
using Rx = WelteRex.Messages;
using Stream = Models.Stream;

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
        /// <summary>
        /// The order is fixed by the constructor: 0 position, 1 GNSS, 2 corrections, 3 L-band, 4
        /// INS, 5 interference, 6 notification. The Update methods pick their hub by these indexes.
        /// </summary>
        private readonly IHubClient[] _hubClients;
        /// <summary>
        /// ctrlClient carries commands through manager and sender; dataClient carries the logs that
        /// dataManager hands to OnMessage.
        /// </summary>
        private readonly SocketClient ctrlClient;
        private readonly SocketClient dataClient;
        private readonly WelteRexMessageManager manager;
        private readonly WelteRexMessageManager dataManager;
        private readonly MessageSender sender;
        /// <summary>
        /// These three states change only through Force; their setter is ReadOnly, which throws.
        /// </summary>
        private readonly ConfigState<RxInfo> rxInfo;
        private readonly ConfigState<ReceiverModel> receiverModel;
        private readonly ConfigState<ErrorStatus> errorStatus;
        /// <summary>
        /// Holds at most one waiter per log ID: ReadLog overwrites the entry for its ID, and
        /// OnMessage removes it when a log with that ID arrives.
        /// </summary>
        private readonly ConcurrentDictionary<MessageID, TaskCompletionSource<NBFMessage>> logsAwaited = new ConcurrentDictionary<MessageID, TaskCompletionSource<NBFMessage>>();
        /// <summary>
        /// The last logs received, kept for later updates. The best solution feeds the track
        /// status, corrections and NTRIP replies; the track status feeds the SBAS fields; the RTK
        /// source feeds the corrections' source ID; heave goes out with the INS push.
        /// </summary>
        private Rx.LorlerixBestSolution bestSolution;
        private Rx.LorlerixTrackStat trackStat;
        private Rx.RTKSource rtkSource;
        private double heave;
        /// <summary>
        /// When this service last set each filter successfully. A filter it never set has no entry.
        /// </summary>
        private readonly ConcurrentDictionary<FILTERID, DateTime> filtersSet = new ConcurrentDictionary<FILTERID, DateTime>();
        /// <summary>
        /// The last ten signal strengths for each beam name. Each queue is touched only under a
        /// lock on the queue itself.
        /// </summary>
        private readonly ConcurrentDictionary<string, Queue<float>> beamStrengths = new ConcurrentDictionary<string, Queue<float>>();
        /// <summary>
        /// Stays empty until a VERSION log reports a script version.
        /// </summary>
        private string luaVersion = string.Empty;
        /// <summary>
        /// Makes ServiceReady go out once, even though ReadConfiguration runs again on every new
        /// data connection.
        /// </summary>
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
            // This array and hubUrls must list the hubs in the same order, because each client
            // gets the URL at its own index.
            _hubClients = new[] { positionHubClient, gnssHubClient, correctionsHubClient, lbandHubClient, insHubClient, interferenceClient, notificationHubClient };
            var hubUrls = new[] { urls.Position, urls.Gnss, urls.Corrections, urls.LBand, urls.Ins, urls.Interference, urls.Notification };
            for (int i = 0; i < _hubClients.Length; i++)
            {
                _hubClients[i].SetupProxy(hubUrls[i]);
                // The lambda captures this local rather than i, whose value has moved on by the
                // time the task runs. StartConnection runs in the background, and the constructor
                // does not wait for it.
                var client = _hubClients[i];
                Task.Run(() => client.StartConnection());
            }

            // The receiver reports these; they are pushed to the notification hub as they change.
            rxInfo = new ConfigState<RxInfo>(new RxInfo(), ModelId.RxInfo, ReadOnly, notificationHubClient);
            // Only the card name is set at first; the rest arrives with the VERSION log.
            receiverModel = new ConfigState<ReceiverModel>(new ReceiverModel { RxIdentifier = cardType.ToString() }, ModelId.ReceiverModel, ReadOnly, notificationHubClient);
            errorStatus = new ConfigState<ErrorStatus>(new ErrorStatus(), ModelId.ErrorStatus, ReadOnly, notificationHubClient);

            var receiver = config.Configuration;
            ctrlClient = new SocketClient(receiver.HostAddress, receiver.CtrlPort);
            dataClient = new SocketClient(receiver.HostAddress, receiver.DataPort);
            manager = new WelteRexMessageManager(ctrlClient, receiver.CtrlRspPort);
            dataManager = new WelteRexMessageManager(dataClient, receiver.DataRspPort);
            sender = new MessageSender(manager, logger);
            // Both handlers are attached before connect, so the first connection and the first
            // logs reach them.
            dataManager.OnMessage += OnMessage;
            // Every connection of the data socket reruns ReadConfiguration on a pool thread, so
            // the logs are requested again after a reconnect.
            dataClient.onConnect += () => Task.Run(ReadConfiguration);
            ctrlClient.connect();
            dataClient.connect();

            // Subscribing last means queue requests arrive only after the sender and the states
            // exist.
            _messageQueue.onMessage += MessageQueue_onMessage;
        }

        /// <summary>
        /// The setter passed to each ConfigState. Any attempt to set receiver-reported state
        /// through it throws NotSupportedException.
        /// </summary>
        private static Task<CommandResponse> ReadOnly<T>(T next, T current) => throw new NotSupportedException();

        /// <summary>
        /// Waits for the receiver, tells Systems the card is ready, then asks for the logs its state
        /// is read from on the data connection.
        /// </summary>
        private async Task ReadConfiguration()
        {
            // With no alive reply, no logs are requested and ServiceReady is not sent; only a
            // later data connection tries again.
            if (!await sender.WaitForAlive())
            {
                _logger?.LogError($"Receiver {_cardType} does not answer");
                return;
            }
            // The logs are requested before ServiceReady, so the card is announced only once its
            // state is on its way.
            await RequestLogs();
            if (!ready)
            {
                ready = true;
                _messageQueue.SendMessage(new ServiceReady(_cardType.ToString()), QueueAddress.SystemsQ, QueueAddress.SystemsEx);
            }
        }

        private async Task RequestLogs()
        {
            // Every LOG names DataRspPort, the response port dataManager was set up with.
            var port = _config.Configuration.DataRspPort;
            foreach (var log in new[] { "VERSIONB ONCE", "LORLERIXINFOB ONCE", "RXSTATUSB ONCE" })
                await sender.SendLogMessage($"LOG {port} {log}");
            // The two GNSS cards report their position and satellites at the update rate.
            // The primary card its corrections, the primary and L-band cards their beams.
            var logs = new List<string>();
            // Result per card: OEM7600_1 gets the best solution and track status; OEM7600_2 gets
            // the L-band, decoder and interference logs; OEM7700 gets both groups, its status log,
            // the INS logs and RTKSOURCEB.
            if (_cardType != CardType.OEM7600_2)
                logs.AddRange(new[] { "LORLERIXBESTSOLUTIONB", "LORLERIXTRACKSTATB" });
            if (_cardType == CardType.OEM7700)
                logs.Add("LORLERIXSTATUSB");
            if (_cardType != CardType.OEM7600_1)
                logs.AddRange(new[] { "LBANDTRACKSTATB", "LORLERIXDECODERSTATUSB", "ITDETECTSTATUSB", "ITPSDFINALB" });
            if (_cardType == CardType.OEM7700)
                logs.AddRange(new[] { "INSATTXB", "SYNCHEAVEB", "INSCALSTATUSB" });
            foreach (var log in logs)
                await sender.SendLogMessage($"LOG {port} {log} ONTIME {1.0 / Math.Max(1, _config.Configuration.UpdateRate)}");
            // RTKSOURCEB is asked for once, here and after each change in SetRtkSource, to fill
            // rtkSource.
            if (_cardType == CardType.OEM7700)
                await sender.SendLogMessage($"LOG {port} RTKSOURCEB ONCE");
        }

        /// <summary>
        /// Asks for one log on the data connection and waits for it.
        /// </summary>
        private NBFMessage ReadLog(MessageID id, string log)
        {
            // The waiter is registered before the request goes out, so a log arriving before
            // SendLogMessage returns still finds it. RunContinuationsAsynchronously keeps its
            // continuations off the OnMessage thread that completes it.
            var next = logsAwaited[id] = new TaskCompletionSource<NBFMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Blocks the calling thread until the receiver acknowledges the request.
            var ack = sender.SendLogMessage($"LOG {_config.Configuration.DataRspPort} {log} ONCE").Result;
            // A refused request throws at once; otherwise the log has 5000 ms to arrive. After a
            // timeout the entry stays in logsAwaited until a log with that ID comes.
            if (!ack.success || !next.Task.Wait(5000))
                throw new TimeoutException($"The receiver sent no {log}: {ack.response}");
            // The result is the copy made in OnMessage, so it is parsed from its start.
            return next.Task.Result;
        }

        /// <summary>
        /// A setting as the receiver reports it in RXCONFIG, or a failed reply when it reports none.
        /// </summary>
        private List<NBFMessage> ReadSettings(MessageID id) => new Rx.RxConfig(ReadLog(MessageID.RxConfig, "RXCONFIGB")).GetMessages(id);

        private object ReadSetting(MessageID id, Func<NBFMessage, object> read)
        {
            // ReadSettings fetches RXCONFIG afresh on each call through ReadLog and keeps only its
            // entries for the given ID, so every setting read costs one log round trip.
            var entries = ReadSettings(id);
            // When RXCONFIG lists several entries, the last one wins. The object return lets a
            // failed CommandResponse and the parsed value share one path; ReadNtripStatus tests
            // which one came back.
            return entries.Count == 0 ? CommandResponse.Failed($"The receiver reports no {id}") : read(entries.Last());
        }

        private object ReadTrackSignals()
        {
            var entries = ReadSettings(MessageID.TrackSignal);
            // A signal listed more than once keeps its last status: GPSL2 ENABLE followed by GPSL2
            // DISABLE counts as disabled.
            var enabled = entries.SelectMany(m => new Rx.TrackSignal(m).Signals).GroupBy(s => s.Signal)
                .ToDictionary(g => g.Key, g => g.Last().Status == Rx.TrackSignal.TRACK.ENABLE);
            // A flag is true when any of its signals is enabled. A signal that RXCONFIG does not
            // list counts as disabled. A name that is not a SINGLESIGNAL member throws, and the
            // dispatcher's catch answers that.
            bool Any(string names) => names.Split(' ').Any(n => enabled.GetValueOrDefault(Enum.Parse<Rx.TrackSignal.SINGLESIGNAL>(n)));
            object signals = new TrackSignal();
            // Every public property of TrackSignal must be a bool with a key in TrackSignals, or
            // the lookup throws. Example: GPS is true when any of GPSL2, GPSL2P, GPSL2C or GPSL1C
            // is enabled.
            foreach (var property in typeof(TrackSignal).GetProperties())
                property.SetValue(signals, Any(TrackSignals[property.Name]));
            return signals;
        }

        /// <summary>
        /// The receiver's signals behind each flag; a constellation's flag stands for its signals that
        /// have no flag of their own, and a signal is tracked only while its constellation is.
        /// </summary>
        private static readonly Dictionary<string, string> TrackSignals = new Dictionary<string, string>
        {
            [nameof(TrackSignal.GPS)] = "GPSL2 GPSL2P GPSL2C GPSL1C", [nameof(TrackSignal.GPSL5_SBASL5)] = "GPSL5 SBASL5",
            [nameof(TrackSignal.GLONASS)] = "GLOL2P GLOL2C", [nameof(TrackSignal.GLOL2)] = "GLOL2", [nameof(TrackSignal.GLOL3)] = "GLOL3",
            [nameof(TrackSignal.GALILEO)] = "GALE5A GALALTBOC GALE5B GALE6", [nameof(TrackSignal.GALE5A_GALALTBOC)] = "GALE5A GALALTBOC",
            [nameof(TrackSignal.GALE5B)] = "GALE5B", [nameof(TrackSignal.GALE6)] = "GALE6",
            [nameof(TrackSignal.BEIDOU)] = "BEIDOUB1C", [nameof(TrackSignal.BEIDOUB2A)] = "BEIDOUB2", [nameof(TrackSignal.BEIDOUB3)] = "BEIDOUB3",
            [nameof(TrackSignal.BEIDOUB2B)] = "BEIDOUB2B",
        };

        private CommandResponse SetTrackSignals(TrackSignal signals)
        {
            var flags = typeof(TrackSignal).GetProperties().ToDictionary(p => p.Name, p => (bool)p.GetValue(signals));
            // Maps the first three letters of a signal name to its constellation's flag, so SBASL5
            // falls under GPS. Every signal in TrackSignals must start with one of these prefixes,
            // or the lookup throws.
            var constellations = new Dictionary<string, string> { ["GPS"] = "GPS", ["SBA"] = "GPS", ["GLO"] = "GLONASS", ["GAL"] = "GALILEO", ["BEI"] = "BEIDOU" };
            var commands = new Dictionary<string, string>();
            // OrderBy sorts false before true, so the four constellation flags come first, and the
            // finer flags then overwrite the commands for the signals they share. Example: with
            // GALILEO on and GALE6 off, GALILEO first writes GALE6 ENABLE, and the GALE6 flag then
            // rewrites it to DISABLE.
            foreach (var flag in flags.OrderBy(f => !constellations.ContainsValue(f.Key)))
                foreach (var signal in TrackSignals[flag.Key].Split(' '))
                    commands[signal] = $"TRACKSIGNAL {signal} {(flag.Value && flags[constellations[signal.Substring(0, 3)]] ? "ENABLE" : "DISABLE")}";
            // All commands go out in one SendMessage call, and its single reply covers them all.
            return sender.SendMessage(commands.Values).Result;
        }

        /// <summary>
        /// Every write goes to the control connection through sender and blocks the calling thread
        /// until the reply.
        /// </summary>
        private CommandResponse Set(string command) => sender.SendMessage(command).Result;

        private static T Data<T>(Message request) => request.Data.Convert<T>();

        /// <summary>
        /// Only these two offset types are reported; ReadInsTranslations drops every other type
        /// INSCONFIG lists.
        /// </summary>
        private static readonly Dictionary<TRANSLATION_TYPE, Rx.INSConfig.OffsetType> Translations = new Dictionary<TRANSLATION_TYPE, Rx.INSConfig.OffsetType>
        {
            [TRANSLATION_TYPE.ANT1] = Rx.INSConfig.OffsetType.Ant1, [TRANSLATION_TYPE.USER] = Rx.INSConfig.OffsetType.User,
        };

        private object ReadInsTranslations()
        {
            var offsets = new Rx.INSConfig(ReadLog(MessageID.INSConfig, "INSCONFIGB")).translations;
            // Each kept offset's type is mapped back to its TRANSLATION_TYPE by searching the
            // dictionary's values.
            return offsets.Where(o => Translations.ContainsValue(o.type)).Select(o => new INSTranslation
            {
                Translation = Translations.First(t => t.Value == o.type).Key,
                Offset = new INSOffset { XOffset = o.x, YOffset = o.y, ZOffset = o.z },
            }).ToList();
        }

        private object ReadInsRotation()
        {
            // First throws when INSCONFIG has no RBV rotation, and the dispatcher turns that into
            // a failed reply.
            var rotation = new Rx.INSConfig(ReadLog(MessageID.INSConfig, "INSCONFIGB")).rotations.First(o => o.type == Rx.INSConfig.OffsetType.RBV);
            return new INSRotation { XRotation = rotation.x, YRotation = rotation.y, ZRotation = rotation.z };
        }

        /// <summary>
        /// Spoofing detection from SKDETECTSTATUS (detection on, then detected), the calibration
        /// from SKCALIBRATESTATUS; a calibration is needed until one passes.
        /// </summary>
        private object ReadSpoofingStatus()
        {
            var detect = ReadLog(MessageID.SKDetectStatus, "SKDETECTSTATUSB");
            // The message keeps its read position: this read consumes the detection-on field, so
            // the next one returns the detected field, where 1 means detected.
            detect.getEnum();
            var detected = detect.getEnum() == 1;
            var calibration = new Rx.SKCalibrateStatus(ReadLog(MessageID.SKCalibrateStatus, "SKCALIBRATESTATUSB"));
            // Every listed calibration set counts, so one PASS anywhere makes a new calibration
            // not required.
            var passed = calibration.CalibrationStatusSets.Where(c => c.CalibrationResult == Rx.SKCalibrateStatus.CalibRes.PASS).ToList();
            // CalibrationStatus casts the latest result by its number, so the two enums must share
            // their values.
            var status = new SpoofingStatus
            {
                DetectStatus = detected ? SpoofingStatus.DetectStatusEnum.DETECTED : SpoofingStatus.DetectStatusEnum.NOT_DETECTED,
                CalibrationStatus = (SpoofingStatus.CalibrationStatusEnum)(int)calibration.CalibrationResult,
                CalibrationRequired = passed.Count > 0 ? SpoofingStatus.CalibrationRequiredEnum.NOT_REQUIRED : SpoofingStatus.CalibrationRequiredEnum.REQUIRED,
            };
            // The last success is the largest timestamp among the passed sets.
            if (passed.Count > 0)
                status.LastSuccessCalibration = Helpers.GetDateTime(0, (int)passed.Max(c => c.Timestamp));
            return status;
        }

        private InterferenceConfig ReadInterferenceConfig() => Config(new Rx.ItPSDFinal(ReadLog(MessageID.ITPSDFinal, "ITPSDFINALB")));

        /// <summary>
        /// Used both for the interference config reply and for the PSD samples pushed in OnMessage,
        /// so both report the same fields.
        /// </summary>
        private static InterferenceConfig Config(Rx.ItPSDFinal psd)
        {
            return new InterferenceConfig { Mode = psd.DataSource, Frequency = psd.Frequency, FftSize = psd.FftSize, TimeAvg = psd.TimeAvgWindow, IntegrationWindow = psd.IntegrationWindow };
        }

        /// <summary>
        /// The programmable filters, each with the time this service last set it.
        /// </summary>
        private object ReadInterferenceFilters()
        {
            var entries = ReadSettings(MessageID.ITProgFiltConfig).Select(m => new Rx.ITProgFiltConfig(m));
            // A filter this service never set gets default(DateTime), which is DateTime.MinValue.
            // Its status travels as a number.
            return entries.Select(f => new InterferenceFilter(f.FilterId, f.Frequency, (int)f.Status, f.FilterMode, f.CutOffFreq,
                filtersSet.GetValueOrDefault(f.FilterId), Helpers.FilterMhz(f.NotchWidth))).ToList();
        }

        private CommandResponse SetInterferenceFilter(InterferenceFilterDataModel filter)
        {
            // Invariant formatting keeps dots as decimal separators in any culture. The time is
            // recorded only on success, so a failed attempt leaves the last-set time as it was.
            var response = Set(FormattableString.Invariant($"ITPROGFILTCONFIG {filter.Frequency} {filter.FilterId} {(filter.Status == 1 ? "ENABLE" : "DISABLE")} {filter.FilterMode} {filter.FilterFrequency} {Helpers.FilterMhz(filter.NotchWidth)}"));
            if (response.Success)
                filtersSet[filter.FilterId] = DateTime.UtcNow;
            return response;
        }

        /// <summary>
        /// The receiver's serial ports (one, or all it reports) with their line settings.
        /// </summary>
        private object ReadSerialPorts(Port? port)
        {
            // Receiver port names are parsed into Port by name and throw when Port has no such
            // member; parity is matched ignoring case.
            var ports = ReadSettings(MessageID.SerialConfig).Select(m => new Rx.SerialConfig(m)).Select(c => new SerialPort
            {
                Port = Enum.Parse<Port>(c.port.ToString()), Baudrate = c.baudRate, Parity = Enum.Parse<Parity>(c.parity.ToString(), true),
                Databits = c.dataBits, Stopbits = c.stopBits,
            }).ToList();
            // When a port is given, First throws if RXCONFIG does not list it.
            return port == null ? ports : ports.First(p => p.Port == port);
        }

        /// <summary>
        /// WorkDone only when the port's settings changed.
        /// </summary>
        private CommandResponse SetSerialPort(SerialPort port)
        {
            // The current settings come from a fresh RXCONFIG read, so an unchanged request costs
            // one read and sends no command.
            var current = (SerialPort)ReadSerialPorts(port.Port);
            if (current.Baudrate == port.Baudrate && current.Parity == port.Parity && current.Databits == port.Databits && current.Stopbits == port.Stopbits)
                return CommandResponse.UpToDate();
            // Parity is sent as its first letter, so NONE goes as N; the trailing N ON is fixed.
            return Set($"SERIALCONFIG {port.Port} {port.Baudrate} {port.Parity.ToString()[0]} {port.Databits} {port.Stopbits} N ON");
        }

        /// <summary>
        /// The receiver's network ports (ICOM1-7): its protocol and "endpoint:socket".
        /// </summary>
        private object ReadNetworkPorts(Port? port)
        {
            // Example: endpoint myhost:2101 gives Endpoint myhost and Socket 2101. Splitting at
            // the last colon keeps any earlier colons in the endpoint, and with no colon the
            // socket is empty. DISABLED maps to NONE; every other protocol is parsed by name.
            var ports = ReadSettings(MessageID.ICOMConfig).Select(m => new Rx.ICOMConfig(m)).Select(c => new NetworkPort
            {
                Port = Enum.Parse<Port>(c.Port.ToString()),
                Protocol = c.Protocol == Rx.ICOMConfig.NetProtocol.DISABLED ? NetworkPort.NetworkProtocol.NONE : Enum.Parse<NetworkPort.NetworkProtocol>(c.Protocol.ToString()),
                Endpoint = c.Endpoint.Contains(':') ? c.Endpoint.Substring(0, c.Endpoint.LastIndexOf(':')) : c.Endpoint,
                Socket = c.Endpoint.Contains(':') ? c.Endpoint.Substring(c.Endpoint.LastIndexOf(':') + 1) : string.Empty,
            }).ToList();
            return port == null ? ports : ports.First(p => p.Port == port);
        }

        /// <summary>
        /// The stream of each of the receiver's ports (or of one): an IMU where its interface mode
        /// takes one in, the ASCII logs it sends as sentences at their rate, else the first stream
        /// whose interface mode (StreamMessageHelper) the port has.
        /// </summary>
        private object ReadStreams(Port? port)
        {
            // One RXCONFIG read and one LOGLIST read serve all the ports.
            var config = new Rx.RxConfig(ReadLog(MessageID.RxConfig, "RXCONFIGB"));
            // ToDictionary throws when two INTERFACEMODE entries name the same port.
            var modes = config.GetMessages(MessageID.InterfaceMode).Select(m => new Rx.InterfaceMode(m)).ToDictionary(m => m.port.ToString());
            // The last CONNECTIMU entry gives the IMU, or the default value when there is none.
            var imu = config.GetMessages(MessageID.ConnectIMU).Select(m => new Rx.ConnectIMU(m).imu).LastOrDefault();
            // Only ASCII logs count as a port's sentences.
            var logs = new Rx.LogList(ReadLog(MessageID.LogList, "LOGLISTB")).entries.Where(e => e.format == WelteRex.MessageType.ASCII).ToList();
            // Names are compared ignoring underscores and case, so RTCM_V3 equals rtcmv3.
            bool Same(Rx.InterfaceMode.Type type, string name) => type.ToString().Replace("_", "").Equals(name.Replace("_", ""), StringComparison.OrdinalIgnoreCase);
            bool Matches(string command)
            {
                var words = command.Split(' ');
                // A mode command must have five words, with the port, the receive mode and the
                // transmit mode in words 1 to 3. A port with no INTERFACEMODE entry matches only
                // NONE NONE.
                return words.Length == 5 && (modes.TryGetValue(words[1], out var mode) ? Same(mode.receive, words[2]) && Same(mode.transmit, words[3]) : words[2] == "NONE" && words[3] == "NONE");
            }
            Stream StreamOf(Port p)
            {
                var sent = logs.Where(e => e.port.ToString() == p.ToString()).ToList();
                if (modes.TryGetValue(p.ToString(), out var mode) && mode.receive == Rx.InterfaceMode.Type.IMU)
                    return new Stream { Port = p, Type = Stream.Data.IMU, Options = new StreamIMU { Model = (StreamIMU.ModelType)(int)imu } };
                // With no ASCII logs on the port, the type is the lowest Stream.Data value whose
                // interface mode matches the port's. The appended NONE keeps First from throwing
                // when nothing matches.
                if (sent.Count == 0)
                    return new Stream { Port = p, Type = Enum.GetValues<Stream.Data>().OrderBy(t => t).Where(t => Matches(new Stream { Port = p, Type = t }.GetInterfaceMode(_cardType))).Append(Stream.Data.NONE).First() };
                // A leading GP is stripped: GPGGA becomes GGA.
                var sentences = sent.Select(e => e.message.ToString()).Select(n => n.StartsWith("GP") ? n.Substring(2) : n).ToList();
                var period = sent.Where(e => e.trigger == LogTrigger.ONTIME).Select(e => e.period).FirstOrDefault();
                var nmea = _cardType == CardType.OEM7600_1 ? Stream.Data.SECONDARY_NMEA_OUT : _cardType == CardType.OEM7600_2 ? Stream.Data.LBandNMEA : Stream.Data.NMEA_OUT;
                // INS_OUT is chosen when every sentence is valid for it, else GnssASCII on the
                // same test. Failing both, the card's NMEA type matches by equality, so First
                // always finds one.
                var type = new[] { Stream.Data.INS_OUT, Stream.Data.GnssASCII, nmea }.First(t => t == nmea || sentences.All(s => s.IsMessageValidOf(t)));
                // The rate is the first ONTIME period inverted and rounded: 0.2 gives 5 and 0.5
                // gives 2, while 2.0 gives Math.Round(0.5), which is 0 under banker's rounding.
                // With no ONTIME log the rate is 0.
                return new Stream { Port = p, Type = type, Options = new StreamNMEA { Sentences = sentences, Rate = period > 0 ? (int)Math.Round(1 / period) : 0 } };
            }
            // Serial ports come first, then network ports, each parsed into Port by name.
            var ports = config.GetMessages(MessageID.SerialConfig).Select(m => new Rx.SerialConfig(m).port.ToString())
                .Concat(config.GetMessages(MessageID.ICOMConfig).Select(m => new Rx.ICOMConfig(m).Port.ToString())).Select(Enum.Parse<Port>);
            // A single requested port is answered even when RXCONFIG does not list it.
            return port == null ? ports.Select(StreamOf).ToList() : StreamOf(port.Value);
        }

        /// <summary>
        /// A port's stream replaces its logs and interface mode: an IMU is connected to it, a
        /// stream with sentences logs each at its rate.
        /// </summary>
        private CommandResponse SetStream(Stream stream)
        {
            // UNLOGALL comes first, so the port's old logs are gone before the new mode and logs
            // are applied.
            var commands = new List<string> { $"UNLOGALL {stream.Port}" };
            // A mode that starts with ~~ means the card has no interface mode for the type, and
            // the request then fails before any command is sent.
            var mode = stream.GetInterfaceMode(_cardType);
            if (stream.Type == Stream.Data.IMU)
                commands.AddRange(new[] { $"CONNECTIMU {stream.Port} {(IMU)(int)stream.Options.Convert<StreamIMU>().Model}", $"INTERFACEMODE {stream.Port} IMU IMU OFF" });
            else if (mode.StartsWith("~~"))
                return CommandResponse.Failed($"No interface mode for {stream.Type}: {mode}");
            else
                commands.Add(mode);
            // Non-IMU streams that carry options log each sentence with the trigger its rate
            // gives.
            if (stream.Type != Stream.Data.IMU && stream.Options != null)
            {
                var nmea = stream.Options.Convert<StreamNMEA>();
                commands.AddRange(nmea.Sentences.Select(s => $"LOG {stream.Port} {s.GetFullMessage()} {s.GetTriggerOf(nmea.Rate)}"));
            }
            // One SendMessage carries the whole list.
            return sender.SendMessage(commands).Result;
        }

        private object ReadLan()
        {
            // Last throws when RXCONFIG has no IPCONFIG entry, and the dispatcher returns that as
            // a failure.
            var ip = new Rx.IPConfig(ReadSettings(MessageID.IPConfig).Last());
            return new Lan { Dhcp = ip.mode == Rx.IPConfig.Mode.DHCP, IpAddress = ip.ip, Subnet = ip.netmask, Gateway = ip.gateway };
        }

        private CommandResponse SetRtkSource(bool enabled)
        {
            var response = Set(enabled ? "RTKSOURCE AUTO ANY" : "RTKSOURCE NONE");
            // RTKSOURCEB is then requested once so that rtkSource, which the corrections push
            // reads, follows the change. Only the request's acknowledgement is awaited, and the
            // reply returned is the RTKSOURCE command's.
            sender.SendLogMessage($"LOG {_config.Configuration.DataRspPort} RTKSOURCEB ONCE").Wait();
            return response;
        }

        /// <summary>
        /// Locked while the solution uses the RTK corrections NTRIP brings; unknown while NTRIP is off.
        /// </summary>
        private object ReadNtripStatus()
        {
            // ReadSetting yields a bool, or a failed CommandResponse that is passed back
            // unchanged.
            var client = ReadSetting(MessageID.NTRIPConfig, m => new Rx.NTRIPConfig(m).type == Rx.NTRIPConfig.Type.Client);
            if (!(client is bool enabled))
                return client;
            // The cached best solution is used instead of a fresh read. Before one arrives,
            // solution is null, and an enabled client reports NOT_LOCKED.
            var solution = bestSolution?.solution;
            return (int)(!enabled ? NtripStat.UNKNOWN
                : solution == Rx.LorlerixBestSolution.SolutionType.RTK || solution == Rx.LorlerixBestSolution.SolutionType.INS_RTK ? NtripStat.LOCKED : NtripStat.NOT_LOCKED);
        }

        private object ReadHdrModes()
        {
            var entries = ReadSettings(MessageID.ITFrontEndMode).Select(m => new Rx.ITFrontEndMode(m));
            // The band is cast by number. HDR gives true and any other front-end mode gives false.
            return entries.Select(e => new HdrMode { Frequency = (HDRFrequencyBand)(int)e.frequency, Mode = e.mode == Rx.ITFrontEndMode.FrontEndMode.HDR, CardType = _cardType }).ToList();
        }

        /// <summary>
        /// Where the correction radios feed the primary card: the UHF radio on COM6 (the UI's
        /// monitoring port), the MF beacon on COM2.
        /// </summary>
        private CommandResponse SetCorrectionInput(string port, string protocol, bool installed) =>
            Set($"INTERFACEMODE {port} {(installed ? protocol : "NONE")} NONE OFF");

        /// <summary>
        /// The receiver's PTP state as the UI's PtpStatus number.
        /// </summary>
        private int ReadPtpStatus()
        {
            // Any state not listed here reports INITIALISING.
            switch (new Rx.PTPDeltatime(ReadLog(MessageID.PTPDeltatime, "PTPDELTATIMEB")).PtpState)
            {
                case Rx.PtpStateEnum.MASTER: return (int)Rx.PtpStatus.TRANSMITTER;
                case Rx.PtpStateEnum.SLAVE: return (int)Rx.PtpStatus.RECEIVER;
                case Rx.PtpStateEnum.FAULTY: return (int)Rx.PtpStatus.ERROR;
                case Rx.PtpStateEnum.DISABLED:
                case Rx.PtpStateEnum.PASSIVE: return (int)Rx.PtpStatus.NONE;
                default: return (int)Rx.PtpStatus.INITIALISING;
            }
        }

        private void OnMessage(NBFMessage message)
        {
            try
            {
                // The one who asked reads its own copy, as a message keeps its read position.
                if (logsAwaited.TryRemove(message.messageID, out var awaited))
                    awaited.TrySetResult(new NBFMessage(message.FullMessage.ToArray()));
                switch (message.messageID)
                {
                    case MessageID.LorlerixBestSolution:
                        // The raw message goes along too, since the UTC time is derived from it.
                        Update(new Rx.LorlerixBestSolution(message), message);
                        break;
                    case MessageID.LorlerixTrackStat:
                        Update(new Rx.LorlerixTrackStat(message));
                        break;
                    case MessageID.RTKSource:
                        // The RTK source is only cached, for the corrections push.
                        rtkSource = new Rx.RTKSource(message);
                        break;
                    case MessageID.LorlerixStatus:
                        Update(new Rx.LorlerixStatus(message));
                        break;
                    case MessageID.LBandTrackStat:
                        Update(new Rx.LBandTrackStat(message));
                        break;
                    case MessageID.LorlerixDecoderStatus:
                        Update(new Rx.LorlerixDecoderStatus(message));
                        break;
                    case MessageID.SYNCHEAVE:
                        // Heave is only cached and goes out with the next INSAttX push.
                        heave = new Rx.SyncHeave(message).Heave;
                        break;
                    case MessageID.INSAttX:
                        Update(new Rx.INSAttX(message));
                        break;
                    case MessageID.INSCalStatus:
                        Update(new Rx.INSCalStatus(message));
                        break;
                    case MessageID.ITDetectStatus:
                        // Interference logs go straight to hub 5 with no cached state.
                        _hubClients[5].Send("UpdateInterferenceStatus", new InterferenceStatus(new Rx.ItDetectStatus(message).Interferences));
                        break;
                    case MessageID.ITPSDFinal:
                        var psd = new Rx.ItPSDFinal(message);
                        _hubClients[5].Send("UpdateInterferencePsdSample", new PsdSample { CardType = _cardType, InterferenceStatus = Config(psd), FrequencyStart = psd.FrequencyStart, ResolutionBandwidth = psd.ResolutionBandwidth, Samples = psd.PowerSpectralDensitySamples });
                        break;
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
                // Errors are logged here and not rethrown.
                _logger?.LogError($"Could not read {message.messageID}: {e.Message}");
            }
        }

        private void Update(Version version)
        {
            var card = version.Get(Version.Type.GPSCARD);
            // A VERSION log without a GPSCARD entry changes nothing.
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
            // Building from a copy of rxInfo.State keeps the fields set from LORLERIXINFO; only
            // the three model flags change.
            rxInfo.Force(new RxInfo(rxInfo.State) { SpanModel = info.Span, LbandOnly = info.LBand, HeadingModel = info.Heading });
        }

        private void Update(WelteRex.Messages.LorlerixInfo info)
        {
            // Copies the current state, so the model flags set from VERSION survive.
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
            // With no status entries the word is 0, and every error reads OK.
            var word = status.RxStatuses.Count > 0 ? status.RxStatuses[0].Status : 0;
            // Eight uppercase hex digits: a word of 0x102 gives 00000102.
            var next = new ErrorStatus { ErrorCode = $"{word:X8}" };
            // Errors[i] follows bit bits[i]. With word 0x80 (bit 7) only Errors[1] is a warning.
            // Errors must hold no more than nine entries, or bits[i] throws.
            var bits = new[] { 1, 7, 8, 11, 12, 14, 15, 18, 20 };
            for (int i = 0; i < next.Errors.Count; i++)
            {
                var error = next.Errors[i];
                error.Status = (word & (1u << bits[i])) != 0 ? StatusType.WARRNING_ERROR : StatusType.OK;
                // Each entry is copied out, changed and stored back at its index.
                next.Errors[i] = error;
            }
            errorStatus.Force(next);
        }

        private void Update(Rx.LorlerixBestSolution solution, NBFMessage message)
        {
            // Cached first, so the track status, corrections and NTRIP status that follow use this
            // solution.
            bestSolution = solution;
            var type = solution.solution.ToString();
            // Example: INS_RTK gives SolType RTK with INSAided and RTKAvailable true; a name that
            // TryParse cannot match gives UNKNOWN. TwoDStdDev joins the latitude and longitude
            // deviations, so 0.03 and 0.04 give 0.05.
            var position = new Position
            {
                SolType = Enum.TryParse<SolutionType>(type.Replace("INS_", ""), true, out var solutionType) ? solutionType : SolutionType.UNKNOWN,
                SolStatus = (SolutionStatus)(int)solution.status,
                Latitude = solution.latitude,
                Longitude = solution.longitude,
                Height = solution.height,
                Heading = solution.heading,
                HeadingAvailable = receiverModel.State.HeadingModel,
                HeadingSD = solution.headingStdDev,
                UTCTime = solution.utcOffset.GetDateTime(message),
                TwoDStdDev = Math.Sqrt(solution.latitudeStdDev * solution.latitudeStdDev + solution.longitudeStdDev * solution.longitudeStdDev),
                INSAided = type.StartsWith("INS"),
                RTKAvailable = type.EndsWith("RTK"),
                DGNSSAvailable = type.EndsWith("Differential") || type.EndsWith("SBAS"),
                PPPAvailable = type.EndsWith("Ultra") || type.EndsWith("Apex"),
                RTKId = solution.stations.FirstOrDefault(),
                VerticalSD = solution.heightStdDev,
            };
            // OEM7700 pushes as the primary position and every other card as the secondary one.
            _hubClients[0].Send(_cardType == CardType.OEM7700 ? "UpdatePosition" : "UpdateSecPosition", position);
        }

        /// <summary>
        /// Satellites tracked from the track status, used from the last best solution; of BeiDou
        /// only the Phase 3 satellites count.
        /// </summary>
        private void Update(Rx.LorlerixTrackStat trackStat)
        {
            this.trackStat = trackStat;
            // Before any best solution arrives, every used count is 0.
            var used = bestSolution?.constellationsUsed ?? new List<Rx.LorlerixBestSolution.Constellation>();
            // Used satellites are matched by the number of the constellation enums, so the two
            // enums must share their values. The BeiDou Phase 3 filter applies to both counts.
            Sats Count(Rx.LorlerixTrackStat.Constellation constellation)
            {
                bool Counted(int svid) => constellation != Rx.LorlerixTrackStat.Constellation.BEIDOU || SateliteUtils.IsBeidouPhase3(svid);
                return new Sats
                {
                    NumberOfTrackedSats = trackStat.satellites.Count(s => s.constellation == constellation && Counted(s.svid)),
                    NumberOfUsedSats = used.Where(c => (int)c.type == (int)constellation).SelectMany(c => c.satellites).Count(Counted),
                };
            }
            var gnss = new Gnss
            {
                GPS = Count(Rx.LorlerixTrackStat.Constellation.GPS),
                GLO = Count(Rx.LorlerixTrackStat.Constellation.GLONASS),
                GAL = Count(Rx.LorlerixTrackStat.Constellation.GALILEO),
                BDS = Count(Rx.LorlerixTrackStat.Constellation.BEIDOU),
                QZSS = Count(Rx.LorlerixTrackStat.Constellation.QZSS),
                HDOP = trackStat.hdop,
                VDOP = trackStat.vdop,
                PDOP = trackStat.pdop,
            };
            // Primary for OEM7700, secondary for any other card.
            _hubClients[1].Send(_cardType == CardType.OEM7700 ? "UpdateGnss" : "UpdateSecGnss", gnss);
        }

        /// <summary>
        /// The correction service's state with the RTK source and the SBAS satellite tracked.
        /// </summary>
        private void Update(Rx.LorlerixStatus status)
        {
            // Empty before any best solution, so the RTK fields stay false and bestSolution is
            // never read while null.
            var solution = bestSolution?.solution.ToString() ?? string.Empty;
            // Before any track status, the SBAS list is empty.
            var sbas = trackStat?.satellites.Where(s => s.constellation == Rx.LorlerixTrackStat.Constellation.SBAS).ToList() ?? new List<Rx.LorlerixTrackStat.Satellite>();
            // The SBAS strength is the highest signal-to-noise ratio, or 0 when there is none,
            // through DefaultIfEmpty. The source ID is 0 when rtkSource is missing or its id is
            // not a number.
            var corrections = new Corrections
            {
                Access = status.enabled,
                Sync = (SyncStatus)(int)status.locked,
                RTKAvailable = solution.EndsWith("RTK"),
                RTKSourceId = int.TryParse(rtkSource?.id, out var id) ? id : 0,
                RTKCorrectionLatency = solution.EndsWith("RTK") ? bestSolution.correctionLatency : 0,
                SBASTracked = sbas.Count > 0,
                SBASPRN = sbas.Select(s => s.svid).FirstOrDefault(),
                SBASSignalStrength = sbas.SelectMany(s => s.signals).Select(s => (double)s.signalToNoise).DefaultIfEmpty().Max(),
            };
            _hubClients[2].Send("UpdateCorrections", corrections);
        }

        /// <summary>
        /// Each beam's signal strength is averaged over its last ten reports.
        /// </summary>
        private void Update(Rx.LBandTrackStat trackStat)
        {
            foreach (var beam in trackStat.beams)
            {
                // GetOrAdd creates an empty queue for a new beam. The lock guards the same queue
                // that the decoder status update reads.
                var strengths = beamStrengths.GetOrAdd(beam.beamName, _ => new Queue<float>());
                lock (strengths)
                {
                    // The eleventh report pushes out the oldest, so at most ten remain.
                    strengths.Enqueue(beam.signalStrength);
                    while (strengths.Count > 10) strengths.Dequeue();
                }
            }
        }

        /// <summary>
        /// The beams the decoder reports, with their averaged signal strength.
        /// </summary>
        private void Update(Rx.LorlerixDecoderStatus status)
        {
            var beams = status.Beams.Select(b =>
            {
                var strengths = beamStrengths.GetOrAdd(b.beamName, _ => new Queue<float>());
                // A beam with no strength reports gets 0.
                lock (strengths) return new TrackedBeam(_cardType, b.beamName, strengths.Count > 0 ? Helpers.AvgData(strengths) : 0);
            }).ToArray();
            // Primary for OEM7700, secondary for any other card.
            _hubClients[3].Send(_cardType == CardType.OEM7700 ? "UpdateLbandPrimary" : "UpdateLbandSecondary", beams);
        }

        /// <summary>
        /// The INS is good while its solution is, a warning while it aligns or converges, else bad.
        /// </summary>
        private void Update(Rx.INSAttX attitude)
        {
            // SOLUTION_GOOD is Good, INACTIVE or SOLUTION_FREE is Bad, and every other status is
            // Warning.
            var state = attitude.Status == INSStatus.SOLUTION_GOOD ? IMUState.Good
                : attitude.Status == INSStatus.INACTIVE || attitude.Status == INSStatus.SOLUTION_FREE ? IMUState.Bad : IMUState.Warning;
            // Heave is the last SYNCHEAVE value, or 0 when none has come.
            _hubClients[4].Send("UpdateIns", new INS { Status = state, Pitch = attitude.Pitch, Roll = attitude.Roll, Heading = attitude.Heading, Heave = heave, INS_DetStatus = attitude.Status });
        }

        private void Update(Rx.INSCalStatus calibration)
        {
            // Insufficient speed and high rotation count as failures; any other source status
            // counts as not started.
            var status = calibration.SourceStatus == Rx.SOURCESTATUS.CALIBRATING ? LEVERARMCALIBSTATUS.IN_PROGRESS
                : calibration.SourceStatus == Rx.SOURCESTATUS.CALIBRATED ? LEVERARMCALIBSTATUS.COMPLETED
                : calibration.SourceStatus == Rx.SOURCESTATUS.INSUFFICIENT_SPEED || calibration.SourceStatus == Rx.SOURCESTATUS.HIGH_ROTATION ? LEVERARMCALIBSTATUS.FAILURE
                : LEVERARMCALIBSTATUS.NOT_STARTED;
            // OffsetType is parsed by name and throws when OFFSETTYPE has no such member;
            // OnMessage logs that.
            _hubClients[4].Send("UpdateLeverArmCalib", new LeverArm
            {
                OffsetType = Enum.Parse<OFFSETTYPE>(calibration.OffsetType.ToString()),
                AxisXOffset = calibration.XAxisOffset, AxisYOffset = calibration.YAxisOffset, AxisZOffset = calibration.ZAxisOffset,
                XUncertainty = calibration.XUncertainty, YUncertainty = calibration.YUncertainty, ZUncertainty = calibration.ZUncertainty,
                Status = status,
                CalibrationCount = (int)calibration.CalibrationCount,
            });
        }

        private async Task<CommandResponse> FactoryReset()
        {
            var response = await sender.SendMessage("FRESET", 10000, false);
            // Only a successful reset sends all the LOG requests again, so the cached states fill
            // again.
            if (response.Success)
                await RequestLogs();
            return response;
        }

        private async Task<CommandResponse> SetAuthCode(string code)
        {
            var response = await sender.SendMessage($"AUTH ADD {code}", 10000, false);
            // As with a reset, a successful code is followed by a fresh request for all the logs.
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
                // Request and READ directions read; every other direction writes.
                var read = request.Direction == MessageDirection.Request || request.Direction == MessageDirection.READ;
                switch (request.Type)
                {
                    // Each guarded read case must stay above the plain case of the same type,
                    // which takes every remaining direction as a write.
                    case MessageType.PpsControl when read:
                        return ReadSetting(MessageID.PPSControl, m =>
                        {
                            var pps = new Rx.PPSControl(m);
                            return new Pps
                            {
                                Control = pps.state == Rx.PPSControl.State.Disabled ? PPSControl.DISABLE : PPSControl.ENABLE,
                                Polarity = pps.polarity == Rx.PPSControl.Polarity.Positive ? PPSPolarity.POSITIVE : PPSPolarity.NEGATIVE,
                                PulseWidth = (int)pps.pulseWidth,
                            };
                        });
                    case MessageType.PpsControl:
                        var pulse = request.Data.Convert<Pps>();
                        // The 1.0 is fixed, and polarity goes by its enum name.
                        return Set($"PPSCONTROL {(pulse.Control == PPSControl.ENABLE ? "ENABLE" : "DISABLE")} {pulse.Polarity} 1.0 {pulse.PulseWidth}");
                    case MessageType.AngleCutOff when read:
                        return ReadSetting(MessageID.ElevationCutoff, m => new Rx.ElevationCutoff(m).angle);
                    case MessageType.AngleCutOff:
                        // One cutoff angle applies to ALL constellations.
                        return Set($"ELEVATIONCUTOFF ALL {request.Data.Convert<int>()}");
                    case MessageType.TrackingSignal when read:
                        return ReadTrackSignals();
                    case MessageType.TrackingSignal:
                        return SetTrackSignals(request.Data.Convert<TrackSignal>());
                    case MessageType.TimeSource when read:
                        return ReadSetting(MessageID.SetTimeBase, m => new TimeSource(Enum.Parse<CONSTELLATION>(new Rx.SetTimeBase(m).PrimarySystem.ToString())));
                    case MessageType.TimeSource:
                        return Set($"SETTIMEBASE {request.Data.Convert<TimeSource>().Constellation} ON");
                    case MessageType.Set_HeadingState when read:
                        return ReadSetting(MessageID.MovingBaseStation, m => new Rx.MovingBaseStation(m).enabled);
                    case MessageType.Set_HeadingState:
                        return Set($"MOVINGBASESTATION {(request.Data.Convert<bool>() ? "ENABLE" : "DISABLE")}");
                    case MessageType.Set_HeadingOffset when read:
                        return ReadSetting(MessageID.HeadingOffset, m => (double)new Rx.HeadingOffset(m).heading);
                    case MessageType.Set_HeadingOffset:
                        // Invariant formatting keeps a dot in the offset; the trailing 0 is fixed.
                        return Set(FormattableString.Invariant($"HEADINGOFFSET {request.Data.Convert<double>()} 0"));
                    case MessageType.Get_RaimMode when read:
                        return ReadSetting(MessageID.RAIMMODE, m => new Rx.RaimMode(m).Mode != Rx.RaimMode.RAIMMODE.DISABLE);
                    case MessageType.Get_RaimMode:
                        // Enabling sends DEFAULT; reading counts every mode except DISABLE as
                        // enabled.
                        return Set($"RAIMMODE {(request.Data.Convert<bool>() ? "DEFAULT" : "DISABLE")}");
                    case MessageType.GetPtpMode when read:
                        return ReadSetting(MessageID.PTPMode, m => new Rx.PTPMode(m).PtpMode != Rx.PtpModeEnum.DISABLE);
                    case MessageType.GetPtpMode:
                        return Set($"PTPMODE {(request.Data.Convert<bool>() ? "ENABLE" : "DISABLE")}");
                    case MessageType.GetPtpProfile when read:
                        return ReadSetting(MessageID.PTPProfile, m => (int)new Rx.PTPProfile(m).Profile);
                    case MessageType.GetPtpProfile:
                        // The number is cast to the enum and sent by name; a number with no member
                        // would appear as digits.
                        return Set($"PTPPROFILE {(Rx.PtpProfileEnum)request.Data.Convert<int>()}");
                    case MessageType.GetPtpTimescale when read:
                        return ReadSetting(MessageID.PTPTimeScale, m => (int)new Rx.PTPTimeScale(m).PtpTimeScale);
                    case MessageType.GetPtpTimescale:
                        return Set($"PTPTIMESCALE {(Rx.TimeScaleEnum)request.Data.Convert<int>()}");
                    case MessageType.GetPtpStatus:
                        return ReadPtpStatus();
                    case MessageType.Set_PPPMode when read:
                        return ReadSetting(MessageID.PPPSource, m => new PPPModeStruct { Mode = Enum.Parse<PPPMode>(new Rx.PPPSource(m).source.ToString(), true), CardType = _cardType });
                    case MessageType.Set_PPPMode:
                        return Set($"PPPSOURCE {request.Data.Convert<PPPMode>()}");
                    case MessageType.Set_BaseStation when read:
                        // The base station is read under Set_BaseStation and written under
                        // GetBaseStation with a write direction. Missing coordinates read as 0.
                        return ReadSetting(MessageID.Fix, m =>
                        {
                            var fix = new Rx.Fix(m);
                            return new BaseStation { Enabled = fix.type == Rx.Fix.Type.Position, Latitude = fix.latitude ?? 0, Longitude = fix.longitude ?? 0, Height = fix.height ?? 0 };
                        });
                    case MessageType.GetBaseStation when !read:
                        var station = request.Data.Convert<BaseStation>();
                        return Set(station.Enabled ? FormattableString.Invariant($"FIX POSITION {station.Latitude} {station.Longitude} {station.Height}") : "FIX NONE");
                    case MessageType.RTK_LOCK_GET when read:
                        // Reads ask RXCONFIG; writes also refresh the cached RTK source through
                        // SetRtkSource.
                        return ReadSetting(MessageID.RTKSource, m => new Rx.RTKSource(m).type != Rx.RTKSource.Type.NONE);
                    case MessageType.RTK_LOCK_GET:
                        return SetRtkSource(request.Data.Convert<bool>());
                    case MessageType.SBAS_CONTROL_GET when read:
                        return ReadSetting(MessageID.SBASControl, m => new Rx.SBASControl(m).enabled);
                    case MessageType.SBAS_CONTROL_GET:
                        return Set($"SBASCONTROL {(request.Data.Convert<bool>() ? "ENABLE" : "DISABLE")} AUTO 0 NONE");
                    case MessageType.NTRIP_GET when read:
                        return ReadSetting(MessageID.NTRIPConfig, m => new Rx.NTRIPConfig(m).type == Rx.NTRIPConfig.Type.Client);
                    case MessageType.NTRIP_GET:
                        // The client is always set on NCOM1.
                        return Set($"NTRIPCONFIG NCOM1 {(request.Data.Convert<bool>() ? "CLIENT V2" : "DISABLED")}");
                    case MessageType.NTRIP_STATUS:
                        return ReadNtripStatus();
                    case MessageType.LBAND_BEAM_GET when read:
                        return ReadSetting(MessageID.AssignLBandBeam, m =>
                        {
                            var beam = new Rx.AssignLBandBeam(m);
                            // Manual mode reports the beam's name, and any other mode reports its
                            // mode name in upper case. Setting an empty name selects AUTO.
                            return new LBandBeam.LBandBeam_Beam { Beam = beam.mode == Rx.AssignLBandBeam.BeamMode.Manual ? beam.name : beam.mode.ToString().ToUpperInvariant(), CardType = _cardType };
                        });
                    case MessageType.LBAND_BEAM_GET:
                        var name = request.Data.Convert<string>();
                        return Set(string.IsNullOrEmpty(name) ? "ASSIGNLBANDBEAM AUTO" : $"ASSIGNLBANDBEAM MANUAL {name}");
                    case MessageType.USER_BEAM_GET when read:
                        return ReadSetting(MessageID.AssignLBandBeam, m =>
                        {
                            var beam = new Rx.AssignLBandBeam(m);
                            return new UserBeam { Frequency = beam.frequency, Bitrate = beam.baudRate, CardType = _cardType };
                        });
                    case MessageType.USER_BEAM_GET:
                        var userBeam = request.Data.Convert<UserBeam>();
                        return Set($"ASSIGNLBANDBEAM MANUAL User {userBeam.Frequency} {userBeam.Bitrate} 6000");
                    case MessageType.HDR_MODE_GET:
                        return ReadHdrModes();
                    case MessageType.HDR_MODE_SET:
                        var hdr = request.Data.Convert<HdrMode>();
                        return Set($"ITFRONTENDMODE {(Rx.ITFrontEndMode.FrequencyBand)(int)hdr.Frequency} {(hdr.Mode ? "HDR" : "CIC3")}");
                    case MessageType.MF_INSTALL_SET:
                        // Installed sets the protocol as the receive mode; not installed sets
                        // NONE. The transmit mode is NONE either way.
                        return SetCorrectionInput("COM2", "RTCM", request.Data.Convert<bool>());
                    case MessageType.HW_INSTALLSTATE_SET:
                        return SetCorrectionInput("COM6", "RTCMV3", request.Data.Convert<bool>());
                    case MessageType.GetIns_Offset when read:
                        return ReadInsTranslations();
                    case MessageType.GetIns_Offset:
                        var translation = request.Data.Convert<INSTranslation>();
                        return Set(FormattableString.Invariant($"SETINSTRANSLATION {translation.Translation} {translation.Offset.XOffset} {translation.Offset.YOffset} {translation.Offset.ZOffset}"));
                    case MessageType.GetIns_Rotation when read:
                        return ReadInsRotation();
                    case MessageType.GetIns_Rotation:
                        var rotation = request.Data.Convert<INSRotation>();
                        return Set(FormattableString.Invariant($"SETINSROTATION RBV {rotation.XRotation} {rotation.YRotation} {rotation.ZRotation}"));
                    case MessageType.GetIns_HeaveFilter when read:
                        return ReadSetting(MessageID.SetHeaveWindow, m => new Rx.SetHeaveWindow(m).FilterLength);
                    case MessageType.GetIns_HeaveFilter:
                        return Set($"SETHEAVEWINDOW {request.Data.Convert<int>()}");
                    case MessageType.ResetIns:
                        return Set("INSCOMMAND RESET");
                    case MessageType.GetCaliOffset:
                        var calibration = request.Data.Convert<LeverArmCalibration>();
                        return Set($"INSCALIBRATE {calibration.Offset} {calibration.Trigger}");
                    case MessageType.TestSpoofing when read:
                        // The spoofing test setting is read from the SKDETECTSTATUS log, parsed as
                        // an SKDetectConfig.
                        return new Rx.SKDetectConfig(ReadLog(MessageID.SKDetectStatus, "SKDETECTSTATUSB")).Configuration;
                    case MessageType.TestSpoofing:
                        return Set($"SKDETECTCONFIG {(request.Data.Convert<bool>() ? "ENABLE" : "DISABLE")}");
                    case MessageType.SpoofingStatus:
                        return ReadSpoofingStatus();
                    case MessageType.SpoofingState:
                        return Set("SKCALIBRATE START");
                    case MessageType.InterferenceState when read:
                        return ReadSetting(MessageID.ITDetectConfig, m => new Rx.ITDetectConfig(m).RFPath != Rx.ITDetectConfig.RFPathEnum.NONE);
                    case MessageType.InterferenceState:
                        return Set($"ITDETECTCONFIG {(request.Data.Convert<bool>() ? "ALL" : "NONE")}");
                    case MessageType.InterferenceConfig when read:
                        return ReadInterferenceConfig();
                    case MessageType.InterferenceConfig:
                        var interference = request.Data.Convert<InterferenceMsg>();
                        return Set($"ITPSDDETECT {interference.Mode} {interference.Frequency}");
                    case MessageType.InterferenceFilter when read:
                        return ReadInterferenceFilters();
                    case MessageType.InterferenceFilter:
                        return SetInterferenceFilter(request.Data.Convert<InterferenceFilterDataModel>());
                    case MessageType.GetNmeaTalker when read:
                        return ReadSetting(MessageID.NMEATalker, m => (int)new Rx.NMEATalker(m).Id);
                    case MessageType.GetNmeaTalker:
                        return Set($"NMEATALKER {Data<NmeaTalker.NmeaTalkerID>(request)}");
                    // The precision is the number of decimals of the GGA latitude and longitude.
                    case MessageType.GetNmeaPrecision when read:
                        // Example: a format of %lm.7 gives 7. Setting writes the same count to
                        // both latitude and longitude.
                        return ReadSetting(MessageID.NMEAFormat, m => int.Parse(new Rx.NMEAFormat(m).format.Split('.').Last()));
                    case MessageType.GetNmeaPrecision:
                        var decimals = Data<int>(request);
                        return sender.SendMessage(new[] { $"NMEAFORMAT GGALATITUDE %lm.{decimals}", $"NMEAFORMAT GGALONGITUDE %lm.{decimals}" }).Result;
                    // The DQI is the GGA quality indicator reported for a PPP solution; 0 keeps the receiver's own.
                    case MessageType.GetNmeaDqi when read:
                        // LastOrDefault gives 0 when no PPP limit is listed, which matches the
                        // meaning of 0 on the set side.
                        return ReadSettings(MessageID.GGAQuality).SelectMany(m => new Rx.GGAQuality(m).limits)
                            .Where(q => q.positionType == Rx.GGAQuality.PositionType.PPP).Select(q => (int)q.qualityIndicator).LastOrDefault();
                    case MessageType.GetNmeaDqi:
                        var dqi = Data<int>(request);
                        return Set(dqi == 0 ? "GGAQUALITY 0" : $"GGAQUALITY 1 PPP {dqi}");
                    case MessageType.GetSerialPort when read:
                        // A request without data asks for every port.
                        return ReadSerialPorts(request.Data == null ? null : Data<Port>(request));
                    case MessageType.GetSerialPort:
                        return SetSerialPort(Data<SerialPort>(request));
                    case MessageType.GetNetworkPort when read:
                        return ReadNetworkPorts(request.Data == null ? null : Data<Port>(request));
                    case MessageType.GetNetworkPort:
                        var network = Data<NetworkPort>(request);
                        var protocol = network.Protocol == NetworkPort.NetworkProtocol.NONE ? "DISABLED" : network.Protocol.ToString();
                        return Set($"ICOMCONFIG {network.Port} {protocol} {network.Endpoint}:{network.Socket}");
                    case MessageType.GetStreamSetup when read:
                        return ReadStreams(request.Data == null ? null : Data<Port>(request));
                    // Every stream setup type writes through SetStream.
                    case MessageType.GetStreamSetup:
                    case MessageType.GetStreamSetupNMEA:
                    case MessageType.GetStreamSetupINS:
                    case MessageType.GetStreamSetupLBand:
                    case MessageType.GetStreamSetupIMU:
                        return SetStream(Data<Stream>(request));
                    case MessageType.GetTrinavConfiguration when read:
                        return ReadSetting(MessageID.LorlerixTriNavVersion, m =>
                        {
                            var trinav = new Rx.LorlerixTriNavVersion(m);
                            return new Trinav { Version = (Trinav.VersionType)(int)trinav.version, NavPoint = trinav.navPoint };
                        });
                    case MessageType.GetTrinavConfiguration:
                        var trinavSet = Data<Trinav>(request);
                        return Set($"LORLERIXTRINAVVERSION {trinavSet.Version} {trinavSet.NavPoint}");
                    case MessageType.GetLan1 when read:
                        return ReadLan();
                    case MessageType.GetLan1:
                        var lan = Data<Lan>(request);
                        return Set(lan.Dhcp ? "IPCONFIG ETHA DHCP" : $"IPCONFIG ETHA STATIC {lan.IpAddress} {lan.Subnet} {lan.Gateway}");
                    case MessageType.InterferenceFilterStatus:
                        return new InterferenceStatus(new Rx.ItDetectStatus(ReadLog(MessageID.ITDetectStatus, "ITDETECTSTATUSB")).Interferences);
                    case MessageType.WelteRexInfoRequest:
                    case MessageType.GetRxInfo:
                        // Cached states, answered with no receiver round trip.
                        return rxInfo.State;
                    case MessageType.GetOemInformation:
                        return receiverModel.State;
                    case MessageType.UrlGetVersion:
                        var model = receiverModel.State;
                        return new RxVersionModel(_cardType.ToString(), model.RxModel, model.RxVersion, luaVersion);
                    case MessageType.GetErrorStatus:
                        return errorStatus.State;
                    case MessageType.LorleRixGetIsAlive:
                        // Blocks the queue handler until the alive check ends.
                        return sender.WaitForAlive().Result;
                    case MessageType.GetSercomActive:
                    case MessageType.Get_Secondary_Position_Status:
                        // Taken from the model info of the reported RxModel.
                        return MessageExtensions.GetModelInfo(receiverModel.State.RxModel).SecPos;
                    // AuthCode is handled only with the Set direction; any other direction falls
                    // through to the failed reply.
                    case MessageType.AuthCode when request.Direction == MessageDirection.Set:
                        return SetAuthCode(request.Data.Convert<string>()).Result;
                    // All three types start the same FRESET.
                    case MessageType.NovaAtelFReset:
                    case MessageType.WelteRexInfoResponse:
                    case MessageType.EnterManufactureMode:
                        return FactoryReset().Result;
                }
                // Unhandled types get a failed reply that names the type and the direction.
                return CommandResponse.Failed($"{request.Type} ({request.Direction}) is not handled by {_cardType}");
            }
            catch (Exception e)
            {
                // The full exception is logged; the reply carries only its message.
                _logger?.LogError($"{e}");
                return CommandResponse.Failed(e.Message);
            }
        }

        public void Dispose()
        {
            // Unsubscribed first, so no request arrives while the connections close.
            _messageQueue.onMessage -= MessageQueue_onMessage;
            // The managers go before the socket clients they were built on.
            manager.Dispose();
            dataManager.Dispose();
            ctrlClient.Dispose();
            dataClient.Dispose();
            // Only hub clients that implement IDisposable are disposed.
            foreach (var client in _hubClients.OfType<IDisposable>())
                client.Dispose();
        }
    }
}
