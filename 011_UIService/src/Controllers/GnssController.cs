/*
 * Serves HTTP endpoints that read and change settings on three GNSS receiver cards by exchanging
 * messages over the injected message queue. Reads mostly call _messageQueue.SendAsync on one
 * card's queue and exchange with a timeout, and return the reply text as received. Writes mostly
 * go through SendManager.SetViaRMQ, addressed by card name. Interference data spans the primary
 * and L-band cards, so the helpers GetFilterInfo and GetFilterConfig query those cards and either
 * merge or choose between their answers. The auth-code endpoint runs a chain of steps: a flag
 * message, the code itself, factory resets of all three cards, restart handlers and a node
 * restart, stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using IO;
using Microsoft.AspNetCore.Mvc;
using MessageQueue;
using MessageQueue.Messages;
using Microsoft.Extensions.Logging;
using Models;
using Newtonsoft.Json;
using UIService.Utils;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace UIService.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its suffix, so every route below sits
    /// under api/gnss.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class GnssController : ControllerBase
    {
        /// <summary>
        /// Card names are used both as keys in the task dictionaries, where they label log lines,
        /// and as the target passed to SetViaRMQ.
        /// </summary>
        private const string GNSS1 = "OEM7700"; 
        private const string GNSS2 = "OEM7600_1"; 
        private const string LBAND = "OEM7600_2";
        
        private readonly IRabbitMessageQueue _messageQueue;
        private readonly ILogger<GnssController> _logger;
        /// <summary>
        /// Built in the constructor from the same injected queue and logger, so set calls and
        /// direct SendAsync calls go through one queue instance.
        /// </summary>
        private SendManager _sendManager;

        public GnssController(IRabbitMessageQueue messageQueue, ILogger<GnssController> logger)
        {
            _messageQueue = messageQueue;
            _logger = logger;
            _sendManager = new SendManager(messageQueue, logger);
        }
        
        [HttpGet("pps")]
        public async Task<ActionResult<Pps>> GetPps()
        {
            // The reply string from SendAsync goes into Ok unparsed, so the client gets the
            // primary card's text after waiting up to 10 seconds.
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.PpsControl), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            var value = response;
            return Ok(value);
        }
        
        [HttpGet("elevation")]
        public async Task<ActionResult<string>> GetElevation()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.AngleCutOff), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            var value = response;
            return Ok(value);
        }
        
        [HttpGet("spoofing")]
        public async Task<ActionResult<bool>> GetSpoofingDetectionConfig()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.TestSpoofing), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }
        
        [HttpGet("spoofing/status")]
        public async Task<ActionResult<SpoofingStatus>> GetSpoofingStatus()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.SpoofingStatus), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }
        
        [HttpGet("interference")]
        public async Task<ActionResult<bool>> GetInterference()
        {
            // The interference state query gets 60 seconds, longer than the 10 used by most other
            // reads.
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.InterferenceState), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(60));
            return Ok(response);
        }
        
        [HttpGet("interference/config")]
        public async Task<ActionResult<InterferenceConfig>> GetInterferenceConfig()
        {
            // GetFilterConfig decides whether the L-band or the primary card's configuration is
            // returned.
            var response = await GetFilterConfig();
            return Ok(response);
        }
        
        [HttpGet("interference/status")]
        public async Task<ActionResult<InterferenceStatus>> GetInterferenceStatus()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.InterferenceFilterStatus), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }
        
        [HttpGet("interference/filter")]
        public async Task<ActionResult<List<InterferenceFilterDataModel>>> GetInterferenceFilter()
        {
            // Returns the merged view from both cards, which always has exactly two entries.
            var filters = await GetFilterInfo();
            return Ok(filters);
        }
        
        [HttpGet("trackingsignal")]
        public async Task<ActionResult<TrackSignal>> GetTrackingSignals()
        {
            // Tracking signal and time source reads wait up to five minutes.
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.TrackingSignal), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromMinutes(5)); 
            return Ok(response);
        }

        [HttpGet("timesource")]
        public async Task<ActionResult<TrackSignal>> GetTimeSource()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.TimeSource), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromMinutes(5)); 
            return Ok(response);
        }
        
        [HttpPost("pps")]
        public Task<IActionResult> SetPPSControl([FromBody] Pps value)
        {
            // Returns SendManager's task directly instead of awaiting it, so its action result
            // becomes the response.
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.PpsControl, value), GNSS1, 30);
        }
        
        [HttpPost("elevation")]
        public async Task<IActionResult> SetElevation([FromBody] int value)
        {
            // Accepts 0 to 90 inclusive. For example, 91 or -1 returns 400 and nothing is sent.
            if (value < 0 || value > 90)
            {
                return BadRequest();
            }
            return await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.AngleCutOff, value), GNSS1, 30);
        }
        
        [HttpPost("authcode")]
        public async Task<IActionResult> SetAuthCodes([FromBody] Models.AuthCode.AuthCodeStruct value)
        {
            var queueName = string.Empty;
            var exchangeName = string.Empty;
            // Chooses the queue and exchange pair for the card type: OEM7700 maps to primary,
            // OEM7600_1 to secondary, and OEM7600_2 to L-band.
            switch (value.CardType)
            {
                case CardType.OEM7700:
                    queueName = QueueAddress.PrimaryGnssQ;
                    exchangeName = QueueAddress.PrimaryGnssEx;
                    break;
                case CardType.OEM7600_1:
                    queueName = QueueAddress.SecondaryGnssQ;
                    exchangeName = QueueAddress.SecondaryGnssEx;
                    break;
                case CardType.OEM7600_2:
                    queueName = QueueAddress.LBandQ;
                    exchangeName = QueueAddress.LBandEx;
                    break;
            }
            //activate flag
            _messageQueue.SendAsync(new Message(MessageDirection.Set, MessageType.AuthCode, "true"), QueueAddress.SystemsQ, QueueAddress.SystemsEx);
            //send authcode
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Set, MessageType.AuthCode, value.AuthCode), queueName, exchangeName, TimeSpan.FromSeconds(150));
            // The reply is parsed with Newtonsoft here. On failure, the flag message is sent again
            // with an empty payload and the card's message is returned as the failure.
            var result = JsonConvert.DeserializeObject<CommandResponse>(response);
            _logger?.LogInformation("Check if AuthCode is correcly apply.");
            if (!result.Success)
            {
                _logger?.LogError("AUTH CODE not set: {0}", result.Message);
                _messageQueue.SendAsync(new Message(MessageDirection.Set, MessageType.AuthCode, string.Empty), QueueAddress.SystemsQ, QueueAddress.SystemsEx);
                return _sendManager.ResponseFailed(result.Message);
            }
            _logger?.LogInformation("Get current card configuration");
            // Once the code is accepted, every card is factory-reset with the same message from
            // SendManager.GetWelteRexFactoryReset. The secondary, L-band and primary resets run in
            // parallel, and each one is keyed by its card name so that failures can be logged.
            var message = await _sendManager.GetWelteRexFactoryReset();
            // Each factory reset has no timeout argument, unlike the other sends in this method.
            _logger?.LogInformation("Prepare list of cards to FReset");
            var taskList = new Dictionary<string, Task<string>>
            {
                {GNSS2, _messageQueue.SendAsync(message, QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx)},
                {LBAND, _messageQueue.SendAsync(message,  QueueAddress.LBandQ, QueueAddress.LBandEx)},
                {GNSS1, _messageQueue.SendAsync(message,  QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx)}
            };
            _logger?.LogInformation("Wait for FReset cards");
            // All three replies are awaited first, so the .Result reads below never block. A
            // faulted send throws here, before any reply is checked.
            await Task.WhenAll(taskList.Select(x => x.Value));
            _logger?.LogInformation("Verify responses after FReset");
            // Replies are checked in insertion order: GNSS2, then LBAND, then GNSS1. The first
            // failure clears the flag and returns, so cards after it go unchecked. These replies
            // are parsed with System.Text.Json.
            foreach (var keyValuePair in taskList)
            {
                _logger?.LogInformation("{0} RESPONSE: {1}", keyValuePair.Key, keyValuePair.Value.Result);
                var resp = JsonSerializer.Deserialize<CommandResponse>(keyValuePair.Value.Result);
                if (!resp.Success)
                {
                    _logger?.LogError($"FReset not finished properly during apply auth code.");
                    _messageQueue.SendAsync(new Message(MessageDirection.Set, MessageType.AuthCode, string.Empty), QueueAddress.SystemsQ, QueueAddress.SystemsEx);
                    return _sendManager.ResponseFailed("FReset not finished properly");
                }
            }
            _logger?.LogInformation("AuthCode process finished properly");
            _logger?.LogInformation("Start Restart process...");
            // Four restart handler messages go to the systems queue in parallel, each with 30
            // seconds to answer. Their replies are not inspected, so only an exception stops the
            // flow here.
            await Task.WhenAll(_messageQueue.SendAsync(new Message(MessageDirection.Set, MessageType.RestartHandlerGNSS1), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Set, MessageType.RestartHandlerGNSS2), QueueAddress.SystemsQ, QueueAddress.SystemsEx , TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Set, MessageType.RestartHandlerLBand), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Set, MessageType.RestartHandlerServer), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)));
            // RestartNode is sent only after all four handlers have answered. Its result is not
            // used, and Ok is returned straight after.
            _messageQueue.SendMessage(new Message(MessageDirection.Set, MessageType.RestartNode), QueueAddress.SystemsQ, QueueAddress.SystemsEx);
            _logger?.LogInformation("Restart the unit OS...");
            return Ok();
        }

        [HttpPost("spoofing")]
        public async Task<IActionResult> SetSpoofingDetectionConfig([FromBody] bool state)
        {
            return await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.TestSpoofing, state), GNSS1, 30); 
        }

        [HttpPost("spoofing/calibration")]
        public async Task<IActionResult> SetSpoofingCalibration()
        {
            // Calibration sends no payload and passes 240 in place of the 30 used by the other
            // sets.
            return await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.SpoofingState), GNSS1, 240);
        }

        [HttpPost("interference")]
        public async Task<IActionResult> SetInterferenceDetectionState([FromBody] bool state) 
        {
            // One message object serves both sends, so both cards receive the same state.
            var message = new Message(MessageDirection.Set, MessageType.InterferenceState, state);
            // The two sends, one targeting LBAND and one targeting GNSS1, start together and are
            // awaited as a pair.
            var taskList = new Dictionary<string, Task<IActionResult>>
            {
                {LBAND, _sendManager.SetViaRMQ(message, LBAND, 30)},
                {GNSS2, _sendManager.SetViaRMQ(message, GNSS1, 30)}, 
            };
            await Task.WhenAll(taskList.Select(x => x.Value));
            var result = true;
            foreach (var task in taskList.Values)
            {
                // The outcome counts as success only if both results are OkResult or
                // AcceptedResult. For example, Ok from LBAND and any other result from GNSS1 gives
                // ResponseFailed.
                if (!(task.Result is OkResult || task.Result is AcceptedResult))
                {
                    result = false;
                }
            }

            if (!result)
            {
                return _sendManager.ResponseFailed("Change interference state FAILED!");
            }
            return Ok();
        }
        
        [HttpPost("interference/config")]
        public async Task<IActionResult> SetInterferenceConfig([FromBody] InterferenceMsg config)
        {
            // An L-band frequency first enables interference on the L-band card, then sends the
            // config there. The state call's result is ignored.
            if (config.Frequency == InterferenceConfig.FrequencyTypes.LBAND)
            {
                await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.InterferenceState, true), LBAND, 30);
                return await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.InterferenceConfig, config), LBAND, 30);
            }

            // For any other frequency, the L-band card is disabled and reset to NONE/OFF before
            // the config goes to GNSS1. Only the last call's result reaches the client.
            await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.InterferenceState, false), LBAND, 30);
            await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.InterferenceConfig, new InterferenceMsg
            {
                Frequency = InterferenceConfig.FrequencyTypes.NONE,
                Mode = InterferenceConfig.DataSourcePSDSamples.OFF
            }), LBAND, 30);
            return await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.InterferenceConfig, config), GNSS1, 30);
        }

        [HttpPost("interference/filter")]
        public async Task<IActionResult> SetInterferenceFilter([FromBody] InterferenceFilterDataModel filter)
        {
            // The merged list shows which card currently holds this FilterId and with what
            // frequency.
            var currentFilters = await GetFilterInfo();
            var currentFilter = currentFilters.FirstOrDefault(x => x.FilterId == filter.FilterId);
            // A filter moving between L-band and a non-L-band frequency is first switched off on
            // its old card. For example, filter 1 moving from LBAND to another frequency sends
            // filter 1 with Status 0 to LBAND, then sends the new filter to GNSS1.
            if (currentFilter.Frequency != filter.Frequency)
            {
                if (currentFilter.Frequency == InterferenceConfig.FrequencyTypes.LBAND ||
                    filter.Frequency == InterferenceConfig.FrequencyTypes.LBAND)
                {
                    // The copy keeps every field of the current filter except Status, which is set
                    // to 0.
                    await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.InterferenceFilter,
                            new InterferenceFilterDataModel
                            {
                                FilterId = currentFilter.FilterId,
                                Frequency = currentFilter.Frequency,
                                Status = 0,
                                FilterMode = currentFilter.FilterMode,
                                FilterFrequency = currentFilter.FilterFrequency,
                                NotchWidth = currentFilter.NotchWidth
                            }),
                        (currentFilter.Frequency == InterferenceConfig.FrequencyTypes.LBAND ? LBAND : GNSS1), 30);
                }
            }

            var message = new Message(MessageDirection.Set, MessageType.InterferenceFilter, filter);
            // The target card follows the new frequency: LBAND for L-band frequencies, GNSS1
            // otherwise.
            return  filter.Frequency == InterferenceConfig.FrequencyTypes.LBAND
                ? await _sendManager.SetViaRMQ(message, LBAND, 30)
                : await _sendManager.SetViaRMQ(message, GNSS1, 30);
        }

        [HttpPost("trackingsignal")]
        public async Task<IActionResult> SetTracingSignals([FromBody] TrackSignal signals)
        {
            return await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.TrackingSignal, signals), GNSS1, 30);
        }
        
        [HttpPost("timesource")]
        public async Task<IActionResult> SetTimeSource([FromBody] TimeSource timeSource)
        {
            return await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.TimeSource, timeSource), GNSS1, 30);
        }
        
        /// <summary>
        /// Queries the L-band and primary cards in parallel and merges their filter lists, then
        /// returns the first two entries as data models.
        /// </summary>
        async Task<List<InterferenceFilterDataModel>> GetFilterInfo()
        {
            var message = new Message(MessageDirection.Request, MessageType.InterferenceFilter);
            var filters = new List<InterferenceFilter>();
            var taskList = new Dictionary<string, Task<string>>
            {
                {LBAND, _messageQueue.SendAsync(message,  QueueAddress.LBandQ, QueueAddress.LBandEx)},
                {GNSS1, _messageQueue.SendAsync(message,  QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx)}
            };
            // Both replies are awaited before .Result is read, and each is parsed as a JSON list
            // of InterferenceFilter.
            await Task.WhenAll(taskList.Select(x => x.Value));
            var result = new Dictionary<string, List<InterferenceFilter>>();
            foreach (var keyValuePair in taskList)
            {
                result.Add(keyValuePair.Key, JsonSerializer.Deserialize<List<InterferenceFilter>>(keyValuePair.Value.Result));
            }
            
            // The primary card's filters form the base list, and L-band entries then replace
            // matching FilterIds.
            filters.AddRange(result[GNSS1]);
            foreach (var filter in result[LBAND])
            {
                var primaryFilter = filters.FirstOrDefault(x => x.FilterId == filter.FilterId);
                // An L-band filter wins if its Status is 1, if the primary entry's frequency is
                // NONE, or if the primary entry was updated earlier. The winner is appended at the
                // end. For example, primary [1, 2] with L-band filter 1 at Status 1 becomes [2,
                // L-band 1].
                if (filter.Status == 1 || primaryFilter.Frequency == InterferenceConfig.FrequencyTypes.NONE || primaryFilter.LastUpdate < filter.LastUpdate)
                {
                    filters.Remove(primaryFilter);
                    filters.Add(filter);
                }
            }
            // Only indexes 0 and 1 are copied, so the merged list needs at least two entries.
            // Their order reflects any replacements made above.
            return new List<InterferenceFilterDataModel>
            {
                new InterferenceFilterDataModel
                {
                    FilterId = filters[0].FilterId,
                    Frequency = filters[0].Frequency,
                    Status = filters[0].Status,
                    FilterMode = filters[0].FilterMode,
                    FilterFrequency = filters[0].FilterFrequency,
                    NotchWidth = filters[0].NotchWidth
                },
                new InterferenceFilterDataModel
                {
                    FilterId = filters[1].FilterId,
                    Frequency = filters[1].Frequency,
                    Status = filters[1].Status,
                    FilterMode = filters[1].FilterMode,
                    FilterFrequency = filters[1].FilterFrequency,
                    NotchWidth = filters[1].NotchWidth
                }
            };
        }
        
        /// <summary>
        /// Asks the L-band card whether interference detection is active. If it is, returns the
        /// L-band card's configuration; otherwise returns the primary card's. Each request waits up
        /// to 10 seconds.
        /// </summary>
        async Task<InterferenceConfig> GetFilterConfig()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.InterferenceState), 
                QueueAddress.LBandQ, QueueAddress.LBandEx, TimeSpan.FromSeconds(10));
            // The reply must be a JSON boolean for parsing to succeed, and it decides which card's
            // configuration is fetched.
            var isActive = JsonSerializer.Deserialize<bool>(response);
            var message = new Message(MessageDirection.Request, MessageType.InterferenceConfig);
            if (isActive)
            {
                var lbandConfig = await _messageQueue.SendAsync(message,
                    QueueAddress.LBandQ, QueueAddress.LBandEx, TimeSpan.FromSeconds(10));
                return JsonSerializer.Deserialize<InterferenceConfig>(lbandConfig);
            }

            var gnssConfig = await _messageQueue.SendAsync(message,
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return JsonSerializer.Deserialize<InterferenceConfig>(gnssConfig);
        }
    }
}
