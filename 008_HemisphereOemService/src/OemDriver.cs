/*
 * Connects a Hemisphere receiver's message manager to a message queue and two hub clients. Status
 * messages from the receiver refresh the shared tuning state, mark the unit installed on the first
 * report and push MF signal figures to a hub. Queue requests are dispatched by type: they either
 * read cached state or send configuration sentences through the manager, blocking until the sends
 * finish. Readiness is announced by a one-shot timer after three seconds, or earlier when the
 * first status message arrives.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Hemisphere;
using Hemisphere.Messages;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Microsoft.Extensions.Logging;
using Models;

namespace HemisphereOemService
{
    public class OemDriver
    {
        /// <summary>
        /// Sentence for automatic tuning, sent both by the tuning model and at the end of install
        /// or uninstall.
        /// </summary>
        private const string autoTune = "$GPMSK,,A,,A";
        private GenericConfiguration _config;
        private ILogger _logger;
        private IRabbitMessageQueue _messageQueue;
        private readonly IHubClient _mfInfoHubClient;
        private readonly IHubClient _notificationHubClient;
        /// <summary>
        /// Read once from configuration and inserted into the "$PCSI,1" sentence during install and
        /// uninstall.
        /// </summary>
        private readonly int updateRate;
        private HemisphereMessageManager manager;
        private Timer timer;
        private ConfigState<MfTuning> tuning;
        /// <summary>
        /// Holds 0 until the first status message arrives and 1 afterwards; nothing else sets it.
        /// </summary>
        private ConfigState<int> installed;
        private string firmware;
        private string serial;
        private bool ready;

        public OemDriver(GenericConfiguration config, HemisphereMessageManager manager, IRabbitMessageQueue messageQueue, IHubClient mfInfoHubClient, IHubClient notificationHubClient, ILogger logger)
        {
            _config = config;

            _logger = logger;

            _logger?.LogInformation($"Hello from OemDriver");

            updateRate = _config.Configuration.UpdateRate;
            _mfInfoHubClient = mfInfoHubClient;
            _notificationHubClient = notificationHubClient;

            this.manager = manager;

            // Must run after the notification hub client is assigned, because both models take it.
            // It must also run before the handlers are subscribed, since both handlers use the
            // models.
            SetupModels();

            _messageQueue = messageQueue;
            manager.OnMessage += OnMessage;
            _messageQueue.onMessage += MessageQueue_onMessage;

            // A period of -1 ms disables repeats, so SystemReady fires at most once from the
            // timer, three seconds after construction.
            timer = new Timer(SystemReady, null, TimeSpan.FromSeconds(3), TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Exceptions and unsuccessful replies both become the same failure text, so callers cannot
        /// tell them apart.
        /// </summary>
        async Task<CommandResponse> BasicUpdate(string command)
        {

            try
            {
                var response = await manager.Send(command, TimeSpan.FromSeconds(3), 3);
                return response.success ? CommandResponse.Succeeded() : CommandResponse.Failed("No response received");
            }
            catch (Exception)
            {
                return CommandResponse.Failed("No response received");
            }
        }

        private void SetupModels()
        {
            // "Auto" maps to the auto-tune sentence. Any other mode sends the frequency with one
            // decimal and a decimal point whatever the host's culture, so 313.5 becomes
            // "$GPMSK,313.5,M,,A".
            tuning = new ConfigState<MfTuning>(new MfTuning(), ModelId.MF_TUNING, (next,_) =>
                BasicUpdate(next.OperatingMode == "Auto" ? autoTune : FormattableString.Invariant($"$GPMSK,{next.Frequency:F1},M,,A")),_notificationHubClient);


            // The update callback throws, so this model only changes through Force.
            installed = new ConfigState<int>(0, ModelId.UNSUPPORTED, (_1, _2) => throw new NotSupportedException(),_notificationHubClient);
        }

        private void OnMessage(HemisphereMessage message)
        {
            // Every message type other than CS0 is ignored.
            if (message.Type == HemisphereMessage.MessageType.CS0)
            {
                Update(new BeaconStatus(message));
            }
        }

        private void Update(BeaconStatus message)
        {
            // The receiver's report replaces the cached tuning: auto mode becomes the default
            // MfTuning, and any other mode becomes the reported frequency.
            if (message.FrequencyMode == BeaconStatus.Mode.Auto)
            {
                tuning.Force(new MfTuning());
            }
            else
            {
                tuning.Force(new MfTuning(message.Frequency));
            }

            // Runs only for the first status message. If the timer has already fired by then,
            // ServiceReady is sent a second time.
            if (installed.State.Equals(0))
            {
                firmware = message.Firmware;
                serial = message.Serial;
                installed.Force(1);
                timer.Dispose();
                SystemReady();
            }

            _mfInfoHubClient.Send("UpdateMfInfo", new MfInfo
            {
                TransmissionRate = message.MSKBitRate,
                Frequency = message.Frequency,
                SnRatio = message.SignalToNoiseRatio,
                SignalStrength = message.SignalStrength,
                WER = message.WordErrorRate,
                BeaconID = message.StationID,
                Health = message.Health,
                AGC = message.AutomaticGainControlGain,
                Available = message.SignalToNoiseRatio >= 7
            });
        }

        /// <summary>
        /// The optional state parameter fits the timer callback signature and also lets Update call
        /// this method directly.
        /// </summary>
        private void SystemReady(object state = null)
        {
            ready = true;

           
            _messageQueue.SendMessage(new ServiceReady(_config.Configuration.DeviceType), QueueAddress.SystemsQ, QueueAddress.SystemsEx);
        }

        /// <summary>
        /// Each reply is returned as an object. Null is returned for unmatched types, and also
        /// after a logged exception, such as a failed parse or a Data value that is not a
        /// JsonElement.
        /// </summary>
        private object MessageQueue_onMessage(byte[] message, bool requiresResponse)
        {
            try
            {
                Message request = new Message(message);

                switch (request.Type)
                {
                    case MessageType.MF_GetOperatingMode:
                        return tuning.State.OperatingMode;
                    case MessageType.MF_GetFrequency:
                        return tuning.State.Frequency;
                    // Writes must be matched here, before the plain MF_GetTuning case below, which
                    // answers reads. Any mode other than "Auto" becomes manual at the given
                    // frequency.
                    case MessageType.MF_GetTuning when request.Direction == MessageDirection.WRITE:
                        {
                            var next = JsonSerializer.Deserialize<MfTuning>(((JsonElement)request.Data).GetRawText());
                            return tuning.Update(next.OperatingMode == "Auto" ? new MfTuning() : new MfTuning(next.Frequency)).Result;
                        }
                    case MessageType.MF_GetTuning:
                        return this.tuning.State;
                    case MessageType.LinuxFReset:
                        // Forces the tuning back to the automatic default.
                        return tuning.ForceUpdate(new MfTuning()).Result;
                    case MessageType.GPS_SerialNumber:
                        return serial;
                    case MessageType.GPS_Firmware:
                        return firmware;
                    case MessageType.InstallationInformation:
                        return installed.State;
                    case MessageType.Firmware:
                        return firmware;
                    case MessageType.Serial:
                        return serial;
                    case MessageType.SystemReady:
                        return ready;
                    case MessageType.MF_SetTuning:
                        {
                            var tuningMessage = new MFTuningMessage(message);

                            return tuning.Update(tuningMessage.Automatic ? new MfTuning() : new MfTuning(tuningMessage.Frequency)).Result;
                        }
                    // Install and Uninstall run the same sequence. Each Wait gives up after 10 s
                    // but does not cancel the send.
                    case MessageType.Install:
                    case MessageType.Uninstall:
                        {
                            var task = manager.Send("$PCSI,8,NITRAM,A", TimeSpan.FromSeconds(5), 5);
                            task.Wait(TimeSpan.FromSeconds(10));

                            var enable = manager.Send("$PCSI,8,NITRAM,E", TimeSpan.FromSeconds(5), 5);
                            enable.Wait(TimeSpan.FromSeconds(10));

                            var update = manager.Send($"$PCSI,1,{updateRate},S", TimeSpan.FromSeconds(5), 5);
                            update.Wait(TimeSpan.FromSeconds(10));

                            var state = this.installed.State;
                            // With no status message received yet, success is returned without
                            // checking any reply.
                            if(state.Equals(0))
                            {
                                return CommandResponse.Succeeded();
                            }

                            // Result blocks until the send completes, even if the earlier Wait
                            // timed out. Only this update-rate reply is checked.
                            var updateResponse = update.Result;
                        
                            if (!updateResponse.success)
                                return CommandResponse.Failed(updateResponse.response);

                            var auto = manager.Send(autoTune, TimeSpan.FromSeconds(5), 5);
                            // Unlike the earlier waits, this one has no time limit.
                            auto.Wait();
                            var autoResponse = auto.Result;

                            if (!autoResponse.success)
                                return CommandResponse.Failed(autoResponse.response);

                            // Records automatic tuning locally once the receiver accepts the
                            // sentence.
                            tuning.Force(new MfTuning());

                            return CommandResponse.Succeeded();
                        }
                }
            }
            catch (Exception e)
            {
                _logger?.LogError($"{e}");
            }
            return null;
        }        
    }
}
