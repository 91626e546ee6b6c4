/*
 * Integration tests that start a WelteRexOemService for one receiver card against a Receiver
 * listening on loopback ports, then drive it through the message queue, the UI's HTTP endpoint and
 * its SignalR status hubs. IClassFixture builds one service per test class, so every test in a
 * class shares one receiver and one service. Settings written by one test stay visible to the
 * next. Most tests write a value with a Set, Response or WRITE message, then read it back with a
 * Request or READ message, so each read checks what the service reports after the write. Hub tests
 * subscribe first, change the receiver, and then drain updates until one carries the new value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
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
using Stream = Models.Stream;

namespace Tests
{
    /// <summary>
    /// One card service (OEM7600_1) as Program wires it, against the receiver stand-in on loopback.
    /// </summary>
    public class CardService : IDisposable
    {
        /// <summary>
        /// Tests drive the receiver directly through this field, setting Position, Spoofed, Motion
        /// and Interferences or reading Settings. They read its Model so they stay correct after
        /// another test has changed it.
        /// </summary>
        public readonly Receiver Receiver;
        /// <summary>
        /// Its handler returns null for every message; the constructor uses it to pass on
        /// ServiceReady once the service has started.
        /// </summary>
        public readonly Responder Systems = new Responder("Systems", m => null);
        /// <summary>
        /// A separate queue connection named CardTest, from which Ask sends requests and waits for
        /// replies, as any other client of the service would.
        /// </summary>
        public readonly MessageQueue.MessageQueue Client = new MessageQueue.MessageQueue("CardTest", SharedLibrariesTests.Broker());
        /// <summary>
        /// Queue connection named after the card and handed to the service; Ask addresses it as
        /// card + "Queue" and card + "Exchange".
        /// </summary>
        private readonly MessageQueue.MessageQueue queue;
        private readonly WelteRexOemService.WelteRexOemService service;
        /// <summary>
        /// Card identifier used for the queue names and expected back as RxIdentifier.
        /// </summary>
        private readonly string card;

        /// <summary>
        /// Default fixture: card OEM7600_1, receiver model DDNRZNTBN, control port 3101 and data
        /// port 3102.
        /// </summary>
        public CardService() : this("OEM7600_1", "DDNRZNTBN", 3101) { }

        /// <summary>
        /// The Receiver listens on both ports before the service starts, because the configuration
        /// points the service's control and data ports at those ports on 127.0.0.1.
        /// </summary>
        protected CardService(string card, string model, int port)
        {
            this.card = card;
            // The second argument, 77, is the serial that the tests read back as RxPSN "77" and
            // SerialNumber 77.
            Receiver = new Receiver(model, 77);
            queue = new MessageQueue.MessageQueue(card, SharedLibrariesTests.Broker());
            // The control port gets port name ICOM1 and the data port, port + 1, gets ICOM2. These
            // match CtrlRspPort and DataRspPort in the configuration below; for the default
            // fixture that is 3101 and 3102.
            Receiver.Listen(port, "ICOM1");
            Receiver.Listen(port + 1, "ICOM2");
            // The hub URLs are built from the UI host, so the service is configured with the same
            // /api/status endpoints that the hub tests subscribe to.
            var hub = UIHost.Url + "/api/notify";
            var status = UIHost.Url + "/api/status/";
            var config = new GenericConfiguration
            {
                Version = "test",
                Configuration = new Configuration { DeviceType = card, HostAddress = "127.0.0.1", CtrlPort = port, CtrlRspPort = "ICOM1", DataPort = port + 1, DataRspPort = "ICOM2" },
                HubUrls = new HubUrls { Position = status + "position", Gnss = status + "gnss", Corrections = status + "corrections", LBand = status + "lband", Ins = status + "ins", Interference = status + "interference", Notification = hub },
            };
            // Each call makes a new HubClient, so each of the seven hub arguments of the
            // constructor gets its own client.
            IHubClient Hub() => new HubClient<WelteRexOemService.WelteRexOemService>(null);
            service = new WelteRexOemService.WelteRexOemService(NullLogger<WelteRexOemService.WelteRexOemService>.Instance, null, queue,
                Options.Create(config), Hub(), Hub(), Hub(), Hub(), Hub(), Hub(), Hub());
            // Blocks until StartAsync completes, so the constructor returns only with the service
            // started; a failed start is thrown here as an AggregateException and fails the
            // fixture.
            service.StartAsync(CancellationToken.None).Wait();
            // Runs only after the service has started.
            Systems.Next(MessageType.ServiceReady);
        }

        /// <summary>
        /// Sends one message to the card's queue and exchange, for example OEM7600_1Queue and
        /// OEM7600_1Exchange, and waits up to 30 seconds for a reply typed as T. The direction
        /// defaults to Request with no data, which is how reads are made; writes pass Set, Response
        /// or WRITE with a value. Because .Result blocks, any exception from SendAsync reaches the
        /// test wrapped in an AggregateException.
        /// </summary>
        public T Ask<T>(MessageType type, MessageDirection direction = MessageDirection.Request, object data = null) =>
            Client.SendAsync<T, Message>(new Message(direction, type, data), card + "Queue", card + "Exchange", TimeSpan.FromSeconds(30)).Result;

        /// <summary>
        /// Stops the service before disposing the queue it was given, then disposes the test's own
        /// client and responder, and the Receiver last.
        /// </summary>
        public virtual void Dispose()
        {
            service.StopAsync(CancellationToken.None).Wait();
            queue.Dispose();
            Client.Dispose();
            Systems.Dispose();
            Receiver.Dispose();
        }
    }

    /// <summary>
    /// The UI collection keeps these tests from running alongside the other UI tests. The shared
    /// fixture means test order can leave state behind, such as the receiver model changed by an
    /// authorisation code.
    /// </summary>
    [Collection("UI")]
    public class CardServiceTests : IClassFixture<CardService>
    {
        private readonly CardService card;

        public CardServiceTests(CardService service) => card = service;

        [Fact]
        public void ReceiverInformationComesFromTheReceiver()
        {
            // RxIdentifier echoes the card name from the configuration, while RxModel and RxPSN
            // come from the Receiver. The expected model is read from the Receiver because another
            // test in this class can change it.
            var model = card.Ask<ReceiverModel>(MessageType.GetOemInformation);
            Assert.Equal(("OEM7600_1", card.Receiver.Model, "77"), (model.RxIdentifier, model.RxModel, model.RxPSN));
            // HeadingModel, and GetSercomActive below, are expected true only when the model is
            // DDNRZNTBN.
            Assert.Equal(card.Receiver.Model == "DDNRZNTBN", model.HeadingModel);
            Assert.Equal(77u, card.Ask<RxInfo>(MessageType.GetRxInfo).SerialNumber);
            Assert.Equal(card.Receiver.Model == "DDNRZNTBN", card.Ask<bool>(MessageType.GetSercomActive));
            Assert.True(card.Ask<bool>(MessageType.LorleRixGetIsAlive));
            Assert.Equal(card.Receiver.Model, card.Ask<RxVersionModel>(MessageType.UrlGetVersion).RxModel);
        }

        [Fact]
        public void AuthCodeIsAppliedOrRefusedByTheReceiver()
        {
            // A code that is not in the comma-separated form is refused.
            Assert.False(card.Ask<CommandResponse>(MessageType.AuthCode, MessageDirection.Set, "BADCODE").Success);

            // The fifth comma-separated field, DDNRNNTBN, is the model the receiver reports once
            // the code is applied.
            Assert.True(card.Ask<CommandResponse>(MessageType.AuthCode, MessageDirection.Set, "A1B2C3,D4E5F6,G7H8J9,K1L2M3,DDNRNNTBN").Success);

            // Gives the service time to take up the new model before it is read back.
            Thread.Sleep(500);
            Assert.Equal("DDNRNNTBN", card.Ask<ReceiverModel>(MessageType.GetOemInformation).RxModel);
            // Once the code is applied, the subscriptions are expected to include Ultra.
            Assert.Contains("Ultra", card.Ask<RxInfo>(MessageType.WelteRexInfoRequest).Subscriptions);
            Assert.False(card.Ask<bool>(MessageType.Get_Secondary_Position_Status));
        }

        [Fact]
        public void FactoryResetClearsTheReceiverAndReportsItsAlmanacLost()
        {
            // The cutoff is set directly on the receiver's ICOM1 port, so the reset can be seen by
            // the value going back to its default. The test expects Handle to return null for this
            // command.
            Assert.Null(card.Receiver.Handle("ELEVATIONCUTOFF ALL 10", "ICOM1"));
            // Before the reset, ALMANAC_UNKNOWN is reported with status OK.
            Assert.Equal(StatusType.OK, card.Ask<ErrorStatus>(MessageType.GetErrorStatus).Errors.Single(e => e.Error == ErrorEnum.ALMANAC_UNKNOWN).Status);

            // Sending WelteRexInfoResponse with the Response direction and false is what this test
            // uses to trigger the factory reset.
            Assert.True(card.Ask<CommandResponse>(MessageType.WelteRexInfoResponse, MessageDirection.Response, false).Success);

            // Settings is keyed by the command word, and after the reset the cutoff reads ALL 5
            // again.
            Assert.Equal("ELEVATIONCUTOFF ALL 5", card.Receiver.Settings["ELEVATIONCUTOFF"]);
            // Gives the service time before the error status is read.
            Thread.Sleep(500);
            var errors = card.Ask<ErrorStatus>(MessageType.GetErrorStatus);
            Assert.Equal("00040000", errors.ErrorCode);
            // After the reset, the lost almanac shows as WARRNING_ERROR.
            Assert.Equal(StatusType.WARRNING_ERROR, errors.Errors.Single(e => e.Error == ErrorEnum.ALMANAC_UNKNOWN).Status);
        }

        [Fact]
        public void SettingsAreReadBackFromTheReceiversConfiguration()
        {
            // Pps is written with polarity NEGATIVE and width 250 but no explicit control; the
            // read-back below expects ENABLE.
            Assert.True(card.Ask<CommandResponse>(MessageType.PpsControl, MessageDirection.Set, new Pps(PPSPolarity.NEGATIVE, 250)).Success);
            Assert.True(card.Ask<CommandResponse>(MessageType.Set_HeadingOffset, MessageDirection.Set, 12.5).Success);
            // PTP mode is written with the Response direction on GetPtpMode and read back with a
            // plain request on the same type.
            Assert.True(card.Ask<CommandResponse>(MessageType.GetPtpMode, MessageDirection.Response, true).Success);

            var pps = card.Ask<Pps>(MessageType.PpsControl);
            Assert.Equal((PPSControl.ENABLE, PPSPolarity.NEGATIVE, 250), (pps.Control, pps.Polarity, pps.PulseWidth));
            Assert.Equal(12.5, card.Ask<double>(MessageType.Set_HeadingOffset));
            Assert.True(card.Ask<bool>(MessageType.GetPtpMode));
            // PTP status is expected to be 0 straight after PTP mode is enabled.
            Assert.Equal(0, card.Ask<int>(MessageType.GetPtpStatus));
            // A negative pulse width is refused.
            Assert.False(card.Ask<CommandResponse>(MessageType.PpsControl, MessageDirection.Set, new Pps { PulseWidth = -5 }).Success);
        }

        [Fact]
        public void ASignalIsTrackedOnlyWhileItsConstellationIs()
        {
            // GPS is off while its L5 signal is requested; GLONASS is on together with L3.
            var set = new TrackSignal { GPS = false, GPSL5_SBASL5 = true, GLONASS = true, GLOL3 = true };
            Assert.True(card.Ask<CommandResponse>(MessageType.TrackingSignal, MessageDirection.Set, set).Success);

            var signals = card.Ask<TrackSignal>(MessageType.TrackingSignal);
            // GPSL5_SBASL5 reads back false because GPS is off. GLOL3 stays on with GLONASS, and
            // GLOL2, left at false in the request, reads false.
            Assert.Equal((false, false, true, true, false), (signals.GPS, signals.GPSL5_SBASL5, signals.GLONASS, signals.GLOL3, signals.GLOL2));
        }

        [Fact]
        public void HubsCarryTheReceiversPositionAndSatellites()
        {
            // Both hubs are subscribed and connected before the position changes, so updates sent
            // after the change are not missed.
            using var positionHub = new HubClient<Position>(null);
            using var gnssHub = new HubClient<Gnss>(null);
            // BlockingCollection lets the SignalR callbacks hand updates to the test thread, which
            // waits on TryTake with a timeout.
            var positions = new BlockingCollection<Position>();
            var satellites = new BlockingCollection<Gnss>();
            positionHub.SetupProxy(UIHost.Url + "/api/status/position");
            positionHub.On<Position>("SecPosition", positions.Add);
            gnssHub.SetupProxy(UIHost.Url + "/api/status/gnss");
            gnssHub.On<Gnss>("SecGnss", satellites.Add);
            positionHub.StartConnection().Wait();
            gnssHub.StartConnection().Wait();
            // Latitude, longitude and height, in the order they are checked below.
            card.Receiver.Position = (-33.86, 151.21, 12.0);

            Position position;
            // Updates sent before the change still carry the old position, so takes repeat until
            // the new latitude arrives. Each take waits at most 5 seconds, and a timeout fails the
            // assertion.
            do Assert.True(positions.TryTake(out position, 5000)); while (position.Latitude != -33.86);
            Assert.Equal((151.21, 12.0), (position.Longitude, position.Height));
            // UTCTime must be current: no more than 5 seconds old and at most 1 second ahead.
            Assert.InRange(position.UTCTime, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(1));
            Assert.True(satellites.TryTake(out var gnss, 5000));
            // Of BeiDou 17-22 only 19-22 are Phase 3.
            Assert.Equal((8, 8, 5, 4, 0), (gnss.GPS.NumberOfTrackedSats, gnss.GPS.NumberOfUsedSats, gnss.GAL.NumberOfTrackedSats, gnss.BDS.NumberOfUsedSats, gnss.GLO.NumberOfTrackedSats));
        }

        [Fact]
        public void UnhandledRequestStillGetsAFailedReply()
        {
            // GetUpgradeStatus still gets a reply, a CommandResponse with Success false, rather
            // than no reply at all.
            var reply = card.Ask<CommandResponse>(MessageType.GetUpgradeStatus);

            Assert.False(reply.Success);
            // The failure message names the message type.
            Assert.Contains("GetUpgradeStatus", reply.Message);
        }
    }

    /// <summary>
    /// The primary card (OEM7700), which also reports the corrections and its L-band beams.
    /// </summary>
    public sealed class PrimaryCardService : CardService
    {
        /// <summary>
        /// Primary card OEM7700 with model DDNRNNTBN, on control port 3103 and data port 3104,
        /// apart from the 3101 and 3102 used by the default fixture.
        /// </summary>
        public PrimaryCardService() : base("OEM7700", "DDNRNNTBN", 3103) { }
    }

    [Collection("UI")]
    public class PrimaryCardServiceTests : IClassFixture<PrimaryCardService>
    {
        private readonly CardService card;
        /// <summary>
        /// Supplies the HTTP client for the UHF test.
        /// </summary>
        private readonly UIHost ui;

        /// <summary>
        /// PrimaryCardService comes from the class fixture, and UIHost is injected next to it.
        /// </summary>
        public PrimaryCardServiceTests(PrimaryCardService service, UIHost host) => (card, ui) = (service, host);

        /// <summary>
        /// Writes here use MessageDirection.WRITE and are read back with READ; the helper returns
        /// only the reply's Success flag.
        /// </summary>
        private bool Set(MessageType type, object value) => card.Ask<CommandResponse>(type, MessageDirection.WRITE, value).Success;

        [Fact]
        public void CorrectionSettingsAreReadBackFromTheReceiver()
        {
            // The base station is written through GetBaseStation and read back through
            // Set_BaseStation.
            Assert.True(card.Ask<CommandResponse>(MessageType.Set_PPPMode, MessageDirection.Set, PPPMode.ULTRA).Success);
            Assert.True(card.Ask<CommandResponse>(MessageType.GetBaseStation, MessageDirection.Set, new BaseStation { Enabled = true, Latitude = 10.5, Longitude = 20.25, Height = 3 }).Success);
            // && stops at the first refused write, so the assertion fails without the later writes
            // being sent.
            Assert.True(Set(MessageType.RTK_LOCK_GET, false) && Set(MessageType.SBAS_CONTROL_GET, true) && Set(MessageType.NTRIP_GET, true));
            // The HDR write turns on one band; the read below returns a list and checks only that
            // L5 is in it and on.
            Assert.True(Set(MessageType.LBAND_BEAM_GET, "IOR") && Set(MessageType.HDR_MODE_SET, new HdrMode { Frequency = HDRFrequencyBand.L5, Mode = true }));

            Assert.Equal(PPPMode.ULTRA, card.Ask<PPPModeStruct>(MessageType.Set_PPPMode).Mode);
            var station = card.Ask<BaseStation>(MessageType.Set_BaseStation);
            Assert.Equal((true, 10.5, 20.25, 3.0), (station.Enabled, station.Latitude, station.Longitude, station.Height));
            Assert.Equal((false, true, true), (card.Ask<bool>(MessageType.RTK_LOCK_GET, MessageDirection.READ), card.Ask<bool>(MessageType.SBAS_CONTROL_GET, MessageDirection.READ), card.Ask<bool>(MessageType.NTRIP_GET, MessageDirection.READ)));
            // With NTRIP just enabled, its status is expected to read NOT_LOCKED.
            Assert.Equal((int)NtripStat.NOT_LOCKED, card.Ask<int>(MessageType.NTRIP_STATUS, MessageDirection.READ));
            Assert.Equal("IOR", card.Ask<LBandBeam.LBandBeam_Beam>(MessageType.LBAND_BEAM_GET, MessageDirection.READ).Beam);
            Assert.Contains(card.Ask<List<HdrMode>>(MessageType.HDR_MODE_GET, MessageDirection.READ), h => h.Frequency == HDRFrequencyBand.L5 && h.Mode);

            // After a user beam is written, the beam name reads back as USER in any letter case.
            Assert.True(Set(MessageType.USER_BEAM_GET, new UserBeam { Frequency = 1545000000, Bitrate = 600 }));
            var user = card.Ask<UserBeam>(MessageType.USER_BEAM_GET, MessageDirection.READ);
            Assert.Equal((1545000000u, 600u, "USER"), (user.Frequency, user.Bitrate, card.Ask<LBandBeam.LBandBeam_Beam>(MessageType.LBAND_BEAM_GET, MessageDirection.READ).Beam.ToUpperInvariant()));
        }

        [Fact]
        public void CorrectionsAndBeamsReachTheHubsOnceAuthorised()
        {
            // Both hubs are connected before the receiver is authorised, so the updates that
            // follow reach the collections.
            using var correctionsHub = new HubClient<Corrections>(null);
            using var lbandHub = new HubClient<TrackedBeam>(null);
            var corrections = new BlockingCollection<Corrections>();
            var beams = new BlockingCollection<TrackedBeam[]>();
            correctionsHub.SetupProxy(UIHost.Url + "/api/status/corrections");
            correctionsHub.On<Corrections>("Corrections", corrections.Add);
            lbandHub.SetupProxy(UIHost.Url + "/api/status/lband");
            lbandHub.On<TrackedBeam[]>("LBandBeams_Primary", beams.Add);
            correctionsHub.StartConnection().Wait();
            lbandHub.StartConnection().Wait();
            // An empty beam name and SBAS on are set before the authorisation code is applied.
            Assert.True(Set(MessageType.LBAND_BEAM_GET, "") && Set(MessageType.SBAS_CONTROL_GET, true));
            // Same code as in the OEM7600_1 tests, ending with this card's model.
            Assert.True(card.Ask<CommandResponse>(MessageType.AuthCode, MessageDirection.Set, "A1B2C3,D4E5F6,G7H8J9,K1L2M3,DDNRNNTBN").Success);

            Corrections update;
            // Updates from before the authorisation are skipped until one reports LOCKED sync with
            // SBAS tracked.
            do Assert.True(corrections.TryTake(out update, 5000)); while (update.Sync != SyncStatus.LOCKED || !update.SBASTracked);
            Assert.Equal((true, 131), (update.Access, update.SBASPRN));
            TrackedBeam[] tracked;
            // Beam lists are drained until one has four entries; AORE's CNo must then equal 44.5
            // to three decimal places.
            do Assert.True(beams.TryTake(out tracked, 5000)); while (tracked.Length != 4);
            Assert.Equal(44.5, tracked.Single(b => b.BeamName == "AORE").CNo, 3);
        }

        [Fact]
        public void InsAndInterferenceSettingsAreReadBackFromTheReceiver()
        {
            // Writes the USER translation offset, the heave filter, the interference spectrum
            // settings and one notch filter, then reads each one back.
            Assert.True(card.Ask<CommandResponse>(MessageType.GetIns_Offset, MessageDirection.Set, new INSTranslation { Translation = TRANSLATION_TYPE.USER, Offset = new INSOffset { XOffset = 1, YOffset = -2, ZOffset = 3.5 } }).Success);
            Assert.True(card.Ask<CommandResponse>(MessageType.GetIns_HeaveFilter, MessageDirection.Set, 35).Success);
            Assert.True(card.Ask<CommandResponse>(MessageType.InterferenceConfig, MessageDirection.Set, new InterferenceMsg { Frequency = InterferenceConfig.FrequencyTypes.GPSL5, Mode = InterferenceConfig.DataSourcePSDSamples.POSTFILTER }).Success);
            var filter = new InterferenceFilterDataModel { FilterId = FILTERID.PF1, Frequency = InterferenceConfig.FrequencyTypes.GPSL2, Status = 1, FilterMode = FILTERMODE.NOTCHFILTER, FilterFrequency = 1227.5f, NotchWidth = NOTCHWIDTH.MHZ_1 };
            Assert.True(card.Ask<CommandResponse>(MessageType.InterferenceFilter, MessageDirection.Set, filter).Success);

            // GetIns_Offset returns every translation. Single picks the USER entry and throws if
            // there is none or more than one.
            var user = card.Ask<List<INSTranslation>>(MessageType.GetIns_Offset).Single(t => t.Translation == TRANSLATION_TYPE.USER).Offset;
            Assert.Equal((1.0, -2.0, 3.5), (user.XOffset, user.YOffset, user.ZOffset));
            Assert.Equal(35, card.Ask<int>(MessageType.GetIns_HeaveFilter));
            var config = card.Ask<InterferenceConfig>(MessageType.InterferenceConfig);
            Assert.Equal((InterferenceConfig.FrequencyTypes.GPSL5, InterferenceConfig.DataSourcePSDSamples.POSTFILTER), (config.Frequency, config.Mode));
            // The filter list is searched the same way for PF1.
            var read = card.Ask<List<InterferenceFilter>>(MessageType.InterferenceFilter).Single(f => f.FilterId == FILTERID.PF1);
            Assert.Equal((InterferenceConfig.FrequencyTypes.GPSL2, 1, 1227.5f, NOTCHWIDTH.MHZ_1), (read.Frequency, read.Status, read.FilterFrequency, read.NotchWidth));
            // LastUpdate must fall within the last minute, so it is a fresh time and not a
            // default.
            Assert.InRange(read.LastUpdate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void SpoofingNeedsACalibrationUntilOnePasses()
        {
            // Spoofed is set on the receiver directly. Before TestSpoofing and SpoofingState are
            // sent, calibration reads REQUIRED and detection reads NOT_DETECTED.
            card.Receiver.Spoofed = true;
            Assert.Equal(SpoofingStatus.CalibrationRequiredEnum.REQUIRED, card.Ask<SpoofingStatus>(MessageType.SpoofingStatus).CalibrationRequired);
            Assert.Equal(SpoofingStatus.DetectStatusEnum.NOT_DETECTED, card.Ask<SpoofingStatus>(MessageType.SpoofingStatus).DetectStatus);

            // TestSpoofing is sent with true and SpoofingState with no data; && skips the second
            // if the first is refused.
            Assert.True(card.Ask<CommandResponse>(MessageType.TestSpoofing, MessageDirection.Set, true).Success && card.Ask<CommandResponse>(MessageType.SpoofingState, MessageDirection.Set).Success);

            var status = card.Ask<SpoofingStatus>(MessageType.SpoofingStatus);
            // Straight after, the spoof is detected and calibration is INPROGRESS.
            Assert.Equal((SpoofingStatus.DetectStatusEnum.DETECTED, SpoofingStatus.CalibrationStatusEnum.INPROGRESS), (status.DetectStatus, status.CalibrationStatus));
            // Waits 2.1 seconds, after which calibration is expected to have passed.
            Thread.Sleep(2100);
            status = card.Ask<SpoofingStatus>(MessageType.SpoofingStatus);
            Assert.Equal((SpoofingStatus.CalibrationStatusEnum.PASS, SpoofingStatus.CalibrationRequiredEnum.NOT_REQUIRED), (status.CalibrationStatus, status.CalibrationRequired));
            // LastSuccessCalibration is nullable; .Value throws if no time was recorded, which
            // fails the test.
            Assert.InRange(status.LastSuccessCalibration.Value, DateTime.UtcNow.AddSeconds(-10), DateTime.UtcNow);
            Assert.True(card.Ask<bool>(MessageType.TestSpoofing));
        }

        [Fact]
        public void InsAndInterferenceReachTheHubs()
        {
            using var insHub = new HubClient<INS>(null);
            using var interferenceHub = new HubClient<PsdSample>(null);
            var ins = new BlockingCollection<INS>();
            var statuses = new BlockingCollection<InterferenceStatus>();
            insHub.SetupProxy(UIHost.Url + "/api/status/ins");
            insHub.On<INS>("InsData", ins.Add);
            interferenceHub.SetupProxy(UIHost.Url + "/api/status/interference");
            interferenceHub.On<InterferenceStatus>("InterferenceStatus", statuses.Add);
            insHub.StartConnection().Wait();
            interferenceHub.StartConnection().Wait();
            // Interference monitoring is enabled and the INS reset before the receiver's motion
            // and interference lists change.
            Assert.True(card.Ask<CommandResponse>(MessageType.InterferenceState, MessageDirection.Set, true).Success && card.Ask<CommandResponse>(MessageType.ResetIns, MessageDirection.Set).Success);
            // Roll, then a middle value that is not checked, then heave; the loop below waits for
            // Roll 3.0 and Heave 0.75.
            card.Receiver.Motion = (3.0, 4.0, 0.75);
            // An entry on a path other than L1, L2 or L5 comes first: the entry after it is still read whole.
            card.Receiver.Interferences = new List<(InterferenceStatus.RFPath, float, int)> { ((InterferenceStatus.RFPath)4, 1278.75f, 1), (InterferenceStatus.RFPath.L2, 1227.6f, 2) };

            INS update;
            // Skips INS updates until both new values arrive.
            do Assert.True(ins.TryTake(out update, 5000)); while (update.Roll != 3.0 || update.Heave != 0.75);
            // Just after ResetIns, the INS is expected to be ALIGNING with IMU state Warning.
            Assert.Equal((IMUState.Warning, INSStatus.ALIGNING), (update.Status, update.INS_DetStatus));
            InterferenceStatus status;
            // Skips interference updates with empty lists, which can arrive before the new
            // entries.
            do Assert.True(statuses.TryTake(out status, 5000)); while (status.Interferences.Count == 0);
            // Index 1 is the L2 entry; CenterFrequency and Severity are nullable, and .Value
            // requires both to be set.
            Assert.Equal((InterferenceStatus.RFPath.L2, 1227.6f, 2), (status.Interferences[1].RFPath, status.Interferences[1].CenterFrequency.Value, status.Interferences[1].Severity.Value));
        }

        [Fact]
        public void PortAndNmeaSettingsAreReadBackFromTheReceiver()
        {
            // COM2 at 115200 baud, even parity, 7 data bits and 2 stop bits.
            var serial = new SerialPort { Port = Port.COM2, Baudrate = 115200, Parity = Parity.EVEN, Databits = 7, Stopbits = 2 };
            // NMEA and port settings are written with the Response direction on the Get message
            // types.
            Assert.True(card.Ask<CommandResponse>(MessageType.GetNmeaPrecision, MessageDirection.Response, 7).Success);
            Assert.True(card.Ask<CommandResponse>(MessageType.GetNmeaTalker, MessageDirection.Response, NmeaTalker.NmeaTalkerID.AUTO).Success);
            Assert.True(card.Ask<CommandResponse>(MessageType.GetNmeaDqi, MessageDirection.Response, 2).Success);
            // The first serial write does work; writing identical settings again reports WorkDone
            // false.
            Assert.True(card.Ask<CommandResponse>(MessageType.GetSerialPort, MessageDirection.Response, serial).WorkDone);
            Assert.False(card.Ask<CommandResponse>(MessageType.GetSerialPort, MessageDirection.Response, serial).WorkDone);
            Assert.True(card.Ask<CommandResponse>(MessageType.GetNetworkPort, MessageDirection.Response, new NetworkPort { Port = Port.ICOM3, Protocol = NetworkPort.NetworkProtocol.UDP, Endpoint = "10.0.0.9", Socket = "5017" }).Success);

            Assert.Equal(7, card.Ask<int>(MessageType.GetNmeaPrecision));
            Assert.Equal((int)NmeaTalker.NmeaTalkerID.AUTO, card.Ask<int>(MessageType.GetNmeaTalker));
            Assert.Equal(2, card.Ask<int>(MessageType.GetNmeaDqi));
            // Serial settings are read per port, with the port passed as the request data.
            var read = card.Ask<SerialPort>(MessageType.GetSerialPort, MessageDirection.Request, Port.COM2);
            Assert.Equal((115200u, Parity.EVEN, 7u, 2u), (read.Baudrate, read.Parity, read.Databits, read.Stopbits));
            var network = card.Ask<List<NetworkPort>>(MessageType.GetNetworkPort).Single(n => n.Port == Port.ICOM3);
            Assert.Equal((NetworkPort.NetworkProtocol.UDP, "10.0.0.9", "5017"), (network.Protocol, network.Endpoint, network.Socket));
        }

        [Fact]
        public void StreamsAreReadBackFromTheReceiversLogsAndInterfaceModes()
        {
            // Writes a stream through the given message type and asserts success. It then reads
            // that port's stream back through GetStreamSetup, with the port as data.
            Stream Set(MessageType type, Stream stream)
            {
                Assert.True(card.Ask<CommandResponse>(type, MessageDirection.Response, stream).Success);
                return card.Ask<Stream>(MessageType.GetStreamSetup, MessageDirection.Request, stream.Port);
            }
            var nmea = Set(MessageType.GetStreamSetupNMEA, new Stream { Port = Port.COM1, Type = Stream.Data.NMEA_OUT, Options = new StreamNMEA { Sentences = new List<string> { "GGA", "HDT" }, Rate = 4 } });
            // Options come back as a JsonElement and must be deserialised into the expected
            // options type.
            var options = ((JsonElement)nmea.Options).Deserialize<StreamNMEA>();
            // The two sentences are joined with a space for comparison, giving "GGA HDT".
            Assert.Equal((Stream.Data.NMEA_OUT, "GGA HDT", 4), (nmea.Type, string.Join(" ", options.Sentences), options.Rate));
            Assert.Equal(Stream.Data.INS_OUT, Set(MessageType.GetStreamSetupINS, new Stream { Port = Port.COM2, Type = Stream.Data.INS_OUT, Options = new StreamNMEA { Sentences = new List<string> { "INSPVA" }, Rate = 1 } }).Type);
            var imu = Set(MessageType.GetStreamSetupIMU, new Stream { Port = Port.COM3, Type = Stream.Data.IMU, Options = new StreamIMU { Model = StreamIMU.ModelType.MicroIMU } });
            Assert.Equal(StreamIMU.ModelType.MicroIMU, ((JsonElement)imu.Options).Deserialize<StreamIMU>().Model);
            Assert.Equal(Stream.Data.RTCMV3_IN, Set(MessageType.GetStreamSetup, new Stream { Port = Port.ICOM4, Type = Stream.Data.RTCMV3_IN }).Type);
            // Setting COM1 to NONE replaces the NMEA stream written to it above.
            Assert.Equal(Stream.Data.NONE, Set(MessageType.GetStreamSetup, new Stream { Port = Port.COM1, Type = Stream.Data.NONE }).Type);
            // An RTCMV3_OUT stream on ICOM5 is refused.
            Assert.False(card.Ask<CommandResponse>(MessageType.GetStreamSetup, MessageDirection.Response, new Stream { Port = Port.ICOM5, Type = Stream.Data.RTCMV3_OUT }).Success);
        }

        [Fact]
        public void TheUhfMonitoringPortTakesNoStreamWhileUhfIsInstalled()
        {
            // Responders for the secondary card and for PCADL answer requests made during this
            // test; their handlers return false and 2 for every message.
            using var secondary = new Responder("OEM7600_1", m => false);
            using var uhf = new Responder("PCADL", m => 2);
            // Marks the UHF hardware as installed.
            Assert.True(card.Ask<CommandResponse>(MessageType.HW_INSTALLSTATE_SET, MessageDirection.Set, true).Success);

            // Port 6 is COM6, as the error text checked below names it.
            var body = "{\"Port\": 6, \"Type\": 9, \"Options\": {\"Sentences\": [\"GGA\"], \"Rate\": 1}}";
            var response = ui.Http.PostAsync("/api/com/stream", new StringContent(body, Encoding.UTF8, "application/json")).Result;

            // The post fails with HTTP 502, and the body carries the UHF message.
            Assert.Equal(((HttpStatusCode)502, true), (response.StatusCode, response.Content.ReadAsStringAsync().Result.Contains("UHF is active on COM6!")));
            // The receiver's INTERFACEMODE for COM6 is still RTCMV3 NONE OFF, so no stream was
            // applied there.
            Assert.Equal("INTERFACEMODE COM6 RTCMV3 NONE OFF", card.Receiver.Settings["INTERFACEMODE COM6"]);
        }
    }
}
