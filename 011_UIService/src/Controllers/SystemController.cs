/*
 * Exposes HTTP endpoints under api/System that turn each call into a Message sent through the
 * injected message queue, and hand back what the receiving service answers. GET actions mostly
 * forward a Request and return the raw reply string unparsed. POST actions send Commands, largely
 * through SendManager.SetViaRMQ, which builds the HTTP result itself. Restarts, factory resets and
 * self-test fan out to several queues at once; where awaited, each device's CommandResponse is
 * folded into one success map. Software upload streams multipart file sections into
 * UploadFileManager's temporary folder, keeping every written path inside it, before asking the
 * systems service to run the update.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MessageQueue;
using MessageQueue.Messages;
using Microsoft.Extensions.Logging;
using Models;
using System;
using IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;

using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using UIService.Utils;
using Newtonsoft.Json;
using System.Linq;

namespace UIService.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its Controller suffix, so every action
    /// sits under api/System. [ApiController] makes a model-binding failure, such as a non-numeric
    /// body for the int or uint actions below, return 400 before the action runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SystemController : ControllerBase
    {
        /// <summary>
        /// Queue client for direct request/reply sends. SendAsync yields the reply body as a
        /// string; SendMessage is used where the code waits for no reply.
        /// </summary>
        private readonly IRabbitMessageQueue _messageQueue;
        private readonly ILogger<SystemController> _logger;
        /// <summary>
        /// Helper built from the same queue and logger. SetViaRMQ takes a message, a QueueAddress
        /// group and a number, and yields the IActionResult the command actions return.
        /// ResponseFailed turns a text into the failure result used across the controller.
        /// </summary>
        private SendManager _sendManager { get; set; }

        public SystemController(IRabbitMessageQueue messageQueue, ILogger<SystemController> logger)
        {
            _messageQueue=messageQueue;
            _logger=logger;
            // The manager is created here rather than injected, so it shares exactly this
            // controller instance's queue and logger.
            _sendManager=new SendManager(_messageQueue, _logger);
        }

        #region REQUESTS

        [HttpGet("oeminfo")]
        public async Task<ActionResult<List<ReceiverModel>>> GetOemInfo()
        {
            _logger?.LogInformation("Precessing GET oem info.");

            List<ReceiverModel> receiverInfo = new List<ReceiverModel>();

            // One Message instance is reused for all three sends.
            var msg = new Message(MessageDirection.Request, MessageType.GetOemInformation);
            // The three sends start together, each with a 10 s limit, so the wait is bounded by
            // the slowest reply rather than the sum of all three.
            List<Task<string>> taskList = new List<Task<string>>
                {
                    _messageQueue.SendAsync(msg, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10)),
                    _messageQueue.SendAsync(msg, QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10)),
                    _messageQueue.SendAsync(msg, QueueAddress.LBandQ, QueueAddress.LBandEx, TimeSpan.FromSeconds(10)),
                };

            // WhenAll throws if any send faults, so a single failing receiver fails the whole
            // request instead of yielding a partial list.
            await Task.WhenAll(taskList);

            // The loop walks taskList rather than completion order, so the list is ordered primary
            // GNSS, secondary GNSS, L-band. Result does not block here because WhenAll has already
            // finished.
            foreach (var response in taskList)
            {
                // System.Text.Json matches property names case-sensitively by default, so the
                // reply JSON must use ReceiverModel's property names as declared.
                receiverInfo.Add(System.Text.Json.JsonSerializer.Deserialize<ReceiverModel>(response.Result));
            }

            return Ok(receiverInfo);
        }

        [HttpGet("upgradefilepath")]
        public async Task<ActionResult> GetUpgradeFileName()
        {
            _logger?.LogInformation("Processing GET upgrade file path.");

            var msg = new Message(MessageDirection.Request, MessageType.GetUpgradeFileName);
            // Unlike the neighbouring GETs, no timeout argument is passed, so the wait here is
            // whatever SendAsync does by default.
            string response = await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx);
            _logger?.LogInformation("Response upgrade file path: {0}", response);

            return Ok(response);
        }

        /// <summary>
        /// Like most GETs here, this forwards a bare Request to the systems queue with a 10 s limit
        /// and returns the reply string unchanged, so the caller sees whatever format the systems
        /// service emits.
        /// </summary>
        [HttpGet("version")]
        public async Task<ActionResult<string>> GetSoftwareVersion()
        {
            _logger?.LogInformation("Processing GET version.");

            var msg = new Message(MessageDirection.Request, MessageType.GetVersion);
            string response = await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
            _logger?.LogInformation("Response version: {0}", response);

            return Ok(response);
        }

        [HttpGet("osversion")]
        public async Task<ActionResult<string>> GetOsVersion()
        {
            _logger?.LogInformation("Processing GET os version.");

            var msg = new Message(MessageDirection.Request, MessageType.GetOsVersion);
            string response = await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
            _logger?.LogInformation("Response version: {0}", response);

            return Ok(response);
        }

        /// <summary>
        /// Receiver info is asked of the primary GNSS queue, not the systems queue.
        /// </summary>
        [HttpGet("rxinfo")]
        public async Task<IActionResult> GetRxInfo()
        {
            _logger?.LogInformation("Processing GET rx info.");

            var msg = new Message(MessageDirection.Request, MessageType.GetRxInfo);
            string response = await _messageQueue.SendAsync(msg, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            _logger?.LogInformation("Response rx info: " + response);

            return Ok(response);
        }

        [HttpGet("lan")]
        public async Task<ActionResult<string>> GetLan()
        {
            _logger?.LogInformation("Processing GET lan.");

            var msg = new Message(MessageDirection.Request, MessageType.GetLan);
            string response = await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
            _logger?.LogInformation("Response lan: " + response);

            return Ok(response);
        }

        [HttpGet("lan2Speed")]
        public async Task<ActionResult<string>> GetLan2Speed()
        {
            _logger?.LogInformation("Processing GET lan 2 speed.");

            var msg = new Message(MessageDirection.Request, MessageType.GetLan2Speed);
            string response = await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
            _logger?.LogInformation("Response lan 2 speed: " + response);

            return Ok(response);
        }

        [HttpGet("wifi")]
        public async Task<ActionResult<string>> GetWifi()
        {
            _logger?.LogInformation("Processing GET wifi.");

            var msg = new Message(MessageDirection.Request, MessageType.GetWifi);
            string response = await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
            _logger?.LogInformation("Response wifi: " + response);

            return Ok(response);
        }

        [HttpGet("antenna")]
        public async Task<ActionResult<string>> GetAntennaVoltage()
        {
            _logger?.LogInformation("Processing GET anetnna.");

            var msg = new Message(MessageDirection.Request, MessageType.GetAntennaVoltage);
            string response = await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
            _logger?.LogInformation("Response antena: " + response);

            return Ok(response);
        }

        [HttpGet("update/systemsw")]
        public async Task<IActionResult> UpdateSystemSoftware()
        {
            // Starts as Ok but is always replaced, either by the SetViaRMQ result or by the
            // failure built in the catch.
            IActionResult response = Ok();
            try
            {
                _logger?.LogInformation("Processing GET update system SW.");
                // This GET carries an empty string as payload and passes 300, more than the 30
                // used by most commands. The POST update/systemsw actions below send a folder or
                // file path instead.
                response = await _sendManager.SetViaRMQ(
                    new Message(MessageDirection.Command, MessageType.UpdateSystemSw, string.Empty),
                    QueueAddress.Systems, 300);
            }
            catch (Exception ex)
            {
                // Any exception from SetViaRMQ becomes a failure response carrying only
                // ex.Message, instead of escaping the action.
                _logger?.LogError("SW Update Exception: " + ex.Message);
                response = _sendManager.ResponseFailed(ex.Message);
            }
            return response;
        }

        [HttpGet("datalogs")]
        public async Task<IActionResult> ExportDataLogs()
        {
            IActionResult response = Ok();
            try
            {
                _logger?.LogInformation("Processing GET datalogs.");
                // Passes 1800, the largest number given to SetViaRMQ anywhere in this controller.
                response = await _sendManager.SetViaRMQ(
                    new Message(MessageDirection.Command, MessageType.ExportDataLogs), QueueAddress.Systems, 1800);
            }
            catch (Exception ex)
            {
                _logger?.LogError("Export Data Logs Exception: " + ex.Message);
                response = _sendManager.ResponseFailed(ex.Message);
            }
            return response;
        }

        [HttpGet("ready")]
        public async Task<IActionResult> GetSystemReadiness()
        {
            _logger?.LogInformation("Processing GET ready.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetSystemReadiness),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));

            return Ok(response);
        }

        [HttpGet("firmware")]
        public async Task<IActionResult> GetFirmwareReadiness()
        {
            _logger?.LogInformation("Processing GET firmware.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetFirmwareReadiness),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));

            return Ok(response);
        }

        [HttpGet("usb")]
        public async Task<IActionResult> GetUSBStatus()
        {
            _logger?.LogInformation("Processing GET usb.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetUSBStatus),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));

            return Ok(response);
        }

        [HttpGet("brightness")]
        public async Task<IActionResult> GetBrightness()
        {
            _logger?.LogInformation("Processing GET brightness.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetBrightness),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));

            return Ok(response);
        }

        [HttpGet("error")]
        public async Task<IActionResult> GetErrorStatus()
        {
            _logger?.LogInformation("Processing GET Error status.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetErrorStatus),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(300));

            return Ok(response);
        }

        [HttpGet("archive/status")]
        public async Task<IActionResult> GetArchiveStatus()
        {
            _logger?.LogInformation("Processing GET Archive status.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetArchiveStatus),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(300));

            return Ok(response);
        }

        [HttpGet("display/status")]
        public async Task<IActionResult> GetDisplayStatus()
        {
            _logger?.LogInformation("Processing GET DisplayReady status.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetDisplayStatus),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));

            return Ok(response);
        }

        [HttpGet("status/upgrade")]
        public async Task<IActionResult> GetUpgradeStatus()
        {
            _logger?.LogInformation("Processing GET Upgrade Software status.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetUpgradeStatus),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(300));

            return Ok(response);
        }

        [HttpGet("status/factoryreset")]
        public async Task<IActionResult> GetFactoryResetStatus()
        {
            _logger?.LogInformation("Processing GET FactoryReset status.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetFactoryResetStatus),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(300));

            return Ok(response);
        }

        [HttpGet("status/reboot")]
        public async Task<IActionResult> GetRebootStatus()
        {
            _logger?.LogInformation("Processing GET Reboot status.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetRebootStatus),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(300));

            return Ok(response);
        }

        [HttpGet("status/authcode")]
        public async Task<IActionResult> GetAuthcodeUpdateStatus()
        {
            _logger?.LogInformation("Processing GET Authcode Update status.");

            var response = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetAuthcodeUpdateStatus),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(300));

            return Ok(response);
        }
        #endregion

        #region COMMANDS

        [HttpPost("restart/linux")]
        public Task<IActionResult> LinuxRestart()
        {
            _logger?.LogInformation("Processing POST restart linux.");

            // The task from SetViaRMQ is returned directly, so no async state machine is needed
            // and its outcome becomes the HTTP result unchanged.
            var msg = new Message(MessageDirection.Command, MessageType.LinuxRestart); 
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("restart/gnss1")]
        public async Task<IActionResult> Gnss1Restart()
        {
            _logger?.LogInformation("Processing POST restart gnss1.");

            var msg = new Message(MessageDirection.Command, MessageType.Gnss1Restart);
            // The restart command's own result is discarded; this endpoint's outcome depends only
            // on the alive check that follows.
            _ = await _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);

            // The alive request goes to the card's own queue, not the systems queue that ran the
            // restart, and may wait up to 300 s for the card to answer.
            msg = new Message(MessageDirection.Request, MessageType.LorleRixGetIsAlive);
            string cardAliveResponseString =
                await _messageQueue.SendAsync(msg, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(300));

            // Only the exact reply string true counts as alive. True, a padded value or a
            // JSON-quoted string all fall through to the failure response.
            if (cardAliveResponseString is "true")
                return Ok();
            else
                return _sendManager.ResponseFailed("GNSS1 card is not ALIVE!");
        }

        [HttpPost("restart/gnss2")]
        public async Task<IActionResult> Gnss2Restart()
        {
            _logger?.LogInformation("Processing POST restart gnss2.");

            var msg = new Message(MessageDirection.Command, MessageType.Gnss2Restart);
            // Same sequence as Gnss1Restart, with the alive check sent to the secondary GNSS
            // queue.
            _ = await _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);

            msg = new Message(MessageDirection.Request, MessageType.LorleRixGetIsAlive);
            string cardAliveResponseString =
                await _messageQueue.SendAsync(msg, QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(300));

            if (cardAliveResponseString is "true")
                return Ok();
            else
                return _sendManager.ResponseFailed("GNSS2 card is not ALIVE!");
        }

        [HttpPost("restart/lband")]
        public async Task<IActionResult> LBandRestart()
        {
            _logger?.LogInformation("Processing POST restart lband.");

            var msg = new Message(MessageDirection.Command, MessageType.LBandRestart);
            // Same sequence as Gnss1Restart, with the alive check sent to the L-band queue.
            _ = await _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);

            msg = new Message(MessageDirection.Request, MessageType.LorleRixGetIsAlive);
            string cardAliveResponseString =
                await _messageQueue.SendAsync(msg, QueueAddress.LBandQ, QueueAddress.LBandEx, TimeSpan.FromSeconds(300));

            if (cardAliveResponseString is "true")
                return Ok();
            else
                return _sendManager.ResponseFailed("LBAND card is not ALIVE!");
        }

        [HttpPost("restart/mf")]
        public Task<IActionResult> MFRestart()
        {
            _logger?.LogInformation("Processing POST restart mf.");

            var msg = new Message(MessageDirection.Command, MessageType.MFRestart); 
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        /// <summary>
        /// Returns Ok synchronously; the restarts it triggers are not waited for.
        /// </summary>
        [HttpPost("restart")]
        public IActionResult RestartAll()
        {
            _logger?.LogInformation("Processing POST restart.");

            // The four card restarts are started, but the combined task is discarded. The Linux
            // restart below is therefore sent right after they are queued, without waiting for any
            // reply, and their faults never reach this action.
            _ = Task.WhenAll(new[]
            {
                _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.Gnss1Restart), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.Gnss2Restart), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.LBandRestart), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.MFRestart), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30))
            });

            // SendMessage's result is unused and not awaited, so "Restart finished." is logged
            // once the messages are handed off, not when anything has restarted.
            _messageQueue.SendMessage(new Message(MessageDirection.Command, MessageType.LinuxRestart), QueueAddress.SystemsQ, QueueAddress.SystemsEx);

            _logger?.LogInformation("Restart finished.");
            
            return Ok();
        }

        [HttpPost("factory/linux")]
        public Task<IActionResult> LinuxFactoryReset()
        {
            _logger?.LogInformation("Processing POST factory linux restart.");

            var msg = new Message(MessageDirection.Command, MessageType.LinuxFReset); 
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("factory/gnss1")]
        public async Task<IActionResult> Gnss1FactoryReset()
        {
            _logger?.LogInformation("Processing POST factory reset gnss1.");

            // The factory-reset message comes from SendManager rather than being built here. The
            // gnss1, gnss2, lband and FactoryResetAll actions all use it; only the QueueAddress
            // group and the number differ (240 here, 120 for gnss2 and lband).
            MessageQueue.IMessage msg = await _sendManager.GetWelteRexFactoryReset();
            var response = await _sendManager.SetViaRMQ(msg, QueueAddress.PrimaryGnss, 240);
            return response;
        }

        [HttpPost("factory/gnss2")]
        public async Task<IActionResult> Gnss2FactoryReset()
        {
            _logger?.LogInformation("Processing POST factory reset gnss2.");

            MessageQueue.IMessage msg = await _sendManager.GetWelteRexFactoryReset();
            return await _sendManager.SetViaRMQ(msg, QueueAddress.SecondaryGnss, 120);
        }

        [HttpPost("factory/lband")]
        public async Task<IActionResult> LBandFactoryReset()
        {
            _logger?.LogInformation("Processing POST factory reset lband.");

            MessageQueue.IMessage msg = await _sendManager.GetWelteRexFactoryReset();
            return await _sendManager.SetViaRMQ(msg, QueueAddress.LBand, 120);
        }

        [HttpPost("factory/mf")]
        public Task<IActionResult> MfFactoryReset()
        {
            // The mf, router and uhf resets all reuse the LinuxFReset type, each sent to its own
            // QueueAddress group with its own number.
            var msg = new Message(MessageDirection.Command, MessageType.LinuxFReset); 
            return _sendManager.SetViaRMQ(msg, QueueAddress.Hemisphere, 120);
        }

        [HttpPost("factory/router")]
        public Task<IActionResult> RouterFactoryReset()
        {
            _logger?.LogInformation("Processing POST factory reset router.");

            var msg = new Message(MessageDirection.Command, MessageType.LinuxFReset); 
            return _sendManager.SetViaRMQ(msg, QueueAddress.Router, 30);
        }

        [HttpPost("factory/uhf")]
        public Task<IActionResult> UhfFactoryReset()
        {
            var msg = new Message(MessageDirection.Command, MessageType.LinuxFReset); 
            return _sendManager.SetViaRMQ(msg, QueueAddress.Pcadl, 120);
        }

        [HttpPost("factory/moxa")]
        public async Task<IActionResult> MoxaFactoryReset()
        {
            _logger?.LogInformation("Processing POST factory reset MOXA.");

            // The two resets run one after the other, not in parallel. The MoxaQ reset (up to 120
            // s) must return before NovaAtelFReset goes to the primary GNSS queue (up to 1
            // minute).
            var msg = new Message(MessageDirection.Command, MessageType.LinuxFReset);
            string moxaResult = await _messageQueue.SendAsync(msg, QueueAddress.MoxaQ, QueueAddress.MoxaEx, TimeSpan.FromSeconds(120));

            msg = new Message(MessageDirection.Command, MessageType.NovaAtelFReset);
            string welterexResult = await _messageQueue.SendAsync(msg, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromMinutes(1));
            
            // Both replies are parsed with Newtonsoft into CommandResponse. Ok requires both
            // Success flags; otherwise both messages are returned, each prefixed by its device and
            // separated by a newline.
            var moxaResponse = JsonConvert.DeserializeObject<CommandResponse>(moxaResult);
            var welterexResponse = JsonConvert.DeserializeObject<CommandResponse>(welterexResult);

            if (moxaResponse.Success && welterexResponse.Success)
            {
                return Ok();
            }
            else
            {
                return _sendManager.ResponseFailed("MOXA: " + moxaResponse.Message + "\n" +
                "WelteRex: " + welterexResponse.Message);
            }
        }

        [HttpPost("factory")]
        public async Task<IActionResult> FactoryResetAll()
        {
            _logger?.LogInformation("Processing POST all factory reset.");

            // The card reset message is fetched before anything is sent, so a failure here ends
            // the action before any device is contacted.
            MessageQueue.IMessage welterexMsg = await _sendManager.GetWelteRexFactoryReset();
            
            // Starting from an empty dictionary keeps the result loop valid if building the send
            // dictionary throws. In that case only the SYSTEM entry is reported.
            var taskList = new Dictionary<string, Task<string>>();
            // PreFReset goes to the systems service first and is not awaited, so the card resets
            // below start without waiting for it.
            _ = _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.PreFReset), 
                QueueAddress.SystemsQ, QueueAddress.SystemsEx);

            // This single LinuxFReset message is shared by the four service queues and, later, by
            // the systems service itself.
            var msg = new Message(MessageDirection.Command, MessageType.LinuxFReset);
            try
            {
                // The keys become the names in the JSON result map. Each send starts as the
                // dictionary is filled, so all seven resets run in parallel, and no timeout
                // argument is given.
                taskList = new Dictionary<string, Task<string>>()
                {
                    ["OEM7700"] = _messageQueue.SendAsync(welterexMsg, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx),
                    ["OEM7600_1"] = _messageQueue.SendAsync(welterexMsg, QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx),
                    ["OEM7600_2"] = _messageQueue.SendAsync(welterexMsg, QueueAddress.LBandQ, QueueAddress.LBandEx),
                    ["SBX4"] = _messageQueue.SendAsync(msg, QueueAddress.HemisphereQ, QueueAddress.HemisphereEx),
                    ["PCADL"] = _messageQueue.SendAsync(msg, QueueAddress.PcadlQ, QueueAddress.PcadlEx),
                    ["MOXA"] = _messageQueue.SendAsync(msg, QueueAddress.MoxaQ, QueueAddress.MoxaEx),
                    ["ROUTER"] = _messageQueue.SendAsync(msg, QueueAddress.RouterQ, QueueAddress.RouterEx)
                };

                _logger?.LogInformation("Waiting for FReset all cards and services.");
                // A fault in any send makes WhenAll throw. The catch only logs it, so the systems
                // service reset still runs and each card's outcome is judged on its own below.
                await Task.WhenAll(taskList.Select(x => x.Value));
            }
            catch (Exception ex)
            {
                _logger?.LogError("FReset Exception: " + ex.Message);
            }

            _logger?.LogInformation("Start FReset System Service.");
            // The systems service is reset only after every card send has settled, successfully or
            // not. This reply is not guarded, so a fault here propagates out of the action.
            string serviceResponse = await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx);

            _logger?.LogInformation("Parse Response from the cards");
            var completeResponse = new Dictionary<string, bool>();
            foreach (var item in taskList)
            {
                // A send that failed or timed out counts as that card's failed reset.
                completeResponse.Add(item.Key, item.Value.IsCompletedSuccessfully && JsonConvert.DeserializeObject<CommandResponse>(item.Value.Result).Success);
            }

            _logger?.LogInformation("Parse response from the service");
            // The systems service result is stored under the fixed key SYSTEM, alongside the card
            // keys.
            completeResponse.Add("SYSTEM", JsonConvert.DeserializeObject<CommandResponse>(serviceResponse).Success);

            // Example: if every send succeeds but ROUTER reports Success false, the map serializes
            // with "ROUTER":false among true entries, and that JSON text becomes the failure
            // message.
            var jsonMessage = JsonConvert.SerializeObject(completeResponse);

            _logger?.LogInformation("Verify Response Success");
            // A single false entry fails the whole request, and the full map is returned so the
            // caller can see which device failed.
            if (completeResponse.Any(x => !x.Value))
            {
                _logger?.LogInformation("RESPONSE: " + jsonMessage);
                return _sendManager.ResponseFailed(jsonMessage);
            }

            // On success the response is held back 15 s, then Ok is returned with the same JSON
            // map.
            await Task.Delay(TimeSpan.FromSeconds(15));
            _logger?.LogInformation("Finished properly: " + jsonMessage);
            return Ok(jsonMessage);
        }

        [HttpPost("lan")]
        public Task<IActionResult> SetLan([FromBody] Lan value)
        {
            _logger?.LogInformation("Processing POST lan.");

            // Reuses the GetLan message type; the only differences from the GET lan request are
            // the Command direction and the bound body as payload. Lan2Speed, wifi and antenna
            // below follow the same pattern.
            var msg = new Message(MessageDirection.Command, MessageType.GetLan, value);
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("lan2Speed")]
        public Task<IActionResult> SetLan2Speed([FromBody] int value)
        {
            _logger?.LogInformation("Processing POST lan 2 speed.");

            var msg = new Message(MessageDirection.Command, MessageType.GetLan2Speed, value);
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("wifi")]
        public Task<IActionResult> SetWiFi([FromBody] Wifi value)
        {
            _logger?.LogInformation("Processing POST wifi.");

            var msg = new Message(MessageDirection.Command, MessageType.GetWifi, value);
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("antenna")]
        public Task<IActionResult> SetAntennaVoltage([FromBody] AntennaVoltage value)
        {
            _logger?.LogInformation("Processing POST antenna.");

            var msg = new Message(MessageDirection.Command, MessageType.GetAntennaVoltage, value);
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("brightness")]
        public Task<IActionResult> SetBrightness([FromBody] uint value)
        {
            _logger?.LogInformation("Processing POST brightness.");

            // uint cannot be negative, so this one check enforces 0-9. A value of 9 is sent on; 10
            // or more gets a 400 without contacting the queue.
            if (value >= 10)
            {
                // Task.FromResult wraps the BadRequest because the method is not async but must
                // still return a Task.
                return Task.FromResult<IActionResult>(BadRequest("Brightness must be in the range 0 - 9"));
            }

            var msg = new Message(MessageDirection.Command, MessageType.GetBrightness, value);
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("brightness/up")]
        public Task<IActionResult> SetBrightnessUp()
        {
            _logger?.LogInformation("Processing POST brightness - up.");

            var msg = new Message(MessageDirection.Command, MessageType.BrightnessUp); 
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("brightness/down")]
        public Task<IActionResult> SetBrightnessDown()
        {
            _logger?.LogInformation("Processing POST brightness - down.");

            var msg = new Message(MessageDirection.Command, MessageType.BrightnessDown); 
            return _sendManager.SetViaRMQ(msg, QueueAddress.Systems, 30);
        }

        [HttpPost("selftest")]
        public async Task<IActionResult> EnterSelftest()
        {
            _logger?.LogInformation("Processing POST entering to selftest.");

            // The same EnterManufactureMode message goes to the three cards now and to the systems
            // service after the restarts.
            var msg = new Message(MessageDirection.Command, MessageType.EnterManufactureMode);

            _logger?.LogInformation("Prepare list of cards to FReset");
            var taskList = new Dictionary<string, Task<string>>()
            {
                ["OEM7600_1"] = _messageQueue.SendAsync(msg, QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx),
                ["OEM7600_2"] = _messageQueue.SendAsync(msg, QueueAddress.LBandQ, QueueAddress.LBandEx),
                ["OEM7700"] = _messageQueue.SendAsync(msg, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx),
            };

            _logger?.LogInformation("Wait for FReset cards");
            // There is no catch here, so a fault in any card send propagates out of the action
            // before any restart is attempted.
            await Task.WhenAll(taskList.Select(x => x.Value));

            _logger?.LogInformation("Verify responses after FReset");
            var response = new Dictionary<string, bool>();
            
            foreach (var task in taskList)
            {
                _logger?.LogInformation(task.Key + " RESPONSE: " + task.Value.Result);
                // Each reply is parsed as CommandResponse, and its Success flag decides whether
                // self-test continues.
                response.Add(task.Key, JsonConvert.DeserializeObject<CommandResponse>(task.Value.Result).Success);
            }

            _logger?.LogInformation("Check if everything is ok");
            // One failing card ends the sequence with no restarts and no manufacture mode set on
            // the systems service.
            if (response.Any(x => !x.Value))
            {
                _logger?.LogError("FReset not finished properly during entering to the selftest.");
                return _sendManager.ResponseFailed("FReset not finished properly");
            }

            _logger?.LogInformation("Start rebooting process...");
            
            // Unlike in RestartAll, these four restarts are awaited before the systems service is
            // put into manufacture mode.
            await Task.WhenAll(new[]
            {
                _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.Gnss1Restart), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.Gnss2Restart), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.LBandRestart), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30)),
                _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.MFRestart), QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30))
            });

            _logger?.LogInformation("Set Manufacture Mode");
            // The reply is awaited but not inspected; only the final Linux restart follows.
            await _messageQueue.SendAsync(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(30));

            _logger?.LogInformation("Start rebooting...");
            // Not awaited, so Ok is returned as soon as the reboot message is handed off.
            _messageQueue.SendMessage(new Message(MessageDirection.Command, MessageType.LinuxRestart), QueueAddress.SystemsQ, QueueAddress.SystemsEx);

            _logger?.LogInformation("Reboot the unit..");

            return Ok();
        }

        [HttpPost("update/systemsw")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> UpdateSystemSW()
        {
            // The boundary is read from the request Content-Type, and the body is consumed section
            // by section as a stream rather than bound as a whole.
            var reader = new MultipartReader(MediaTypeHeaderValue.Parse(Request.ContentType).Boundary.Value, HttpContext.Request.Body);
            var section = await reader.ReadNextSectionAsync();
            // Holds the last subDirectory form value seen. A file is saved under whatever value is
            // current when its section is reached, so that field must come before the files it
            // applies to. Example: subDirectory=fw followed by a.bin saves into the fw subfolder;
            // the reverse order saves a.bin straight into the temporary folder.
            var subDirectory = string.Empty;

            while (section != null)
            {
                ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var contentDisposition);

                // Only a file section is checked for its name; a form field has none.
                if (UploadFileManager.HasFileContentDisposition(contentDisposition) && !UploadFileManager.HasProperFileType(contentDisposition))
                {
                    // Rejection returns at once; files already written by earlier sections stay in
                    // the temporary folder.
                    return _sendManager.ResponseFailed("Incorrect file!");
                }

                _logger?.LogError("Extension: " + Path.GetExtension(contentDisposition.FileName.Value) + ", filename: " + contentDisposition.FileName.Value);

                if (UploadFileManager.HasFileContentDisposition(contentDisposition))
                {
                    // SaveFileAsync throws InvalidOperationException for a directory or file name
                    // that resolves outside the temporary folder. Nothing here catches it.
                    await SaveFileAsync(section, subDirectory);
                    var nextSection = await reader.ReadNextSectionAsync();
                    section = nextSection;
                }
                else
                {
                    if (UploadFileManager.HasFormDataContentDisposition(contentDisposition))
                    {
                        // Only a form field named exactly subDirectory is read; any other field is
                        // skipped by moving on to the next section.
                        if (contentDisposition.Name == "subDirectory")
                        {
                            using var streamReader = new StreamReader(section.Body, System.Text.Encoding.UTF8);
                            subDirectory = await streamReader.ReadToEndAsync();
                        }
                    }
                    var nextSection = await reader.ReadNextSectionAsync();
                    section = nextSection;
                }
            }

            // The update command is not awaited and points at the whole temporary folder, not the
            // subdirectory. Ok therefore means the files were stored, not that the update
            // succeeded.
            _ = _sendManager.SetViaRMQ(new Message(MessageDirection.Command, MessageType.UpdateSystemSw, UploadFileManager.TmpFolderPath),
                QueueAddress.Systems, 300);

            return Ok();
        }

        /// <summary>
        /// Shares route and verb with the multipart action; [Consumes] selects this overload for
        /// application/json bodies, which carry a single JSON string.
        /// </summary>
        [HttpPost("update/systemsw")]
        [Consumes("application/json")]
        public async Task<IActionResult> UpdateSystemSW([FromBody] string filePath)
        {
            // IsNullOrWhiteSpace alone already covers null and empty, so null, an empty string and
            // blanks all get the failure without anything being sent.
            if (string.IsNullOrEmpty(filePath) || String.IsNullOrWhiteSpace(filePath))
            {
                return _sendManager.ResponseFailed("Empty file path!");
            }

            // Awaits SetViaRMQ and returns its result, unlike the multipart overload, which
            // returns before the update outcome is known.
            var response = await _sendManager.SetViaRMQ(new Message(MessageDirection.Command, MessageType.UpdateSystemSw, filePath), QueueAddress.Systems, 300);

            return response;
        }

        [HttpPost("display/status")]
        public IActionResult UpdateDisplayStatus([FromBody] bool status)
        {
            // The status is sent as a Command with the GetDisplayStatus type and not awaited, so
            // Ok is returned whatever the systems service answers.
            _ = _messageQueue.SendAsync(new Message(MessageDirection.Command, MessageType.GetDisplayStatus, status), 
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));

            return Ok();
        }

        #endregion

        #region PRIVATE_METHODS

        /// <summary>
        /// Saving file to the temporary folder.
        /// </summary>
        private async Task<long> SaveFileAsync(MultipartSection section, string subDirectory)
        {
            // Null is normalized to empty, so Path.Combine below yields the base folder itself.
            if (subDirectory == null)
                subDirectory = string.Empty;

            var tmpFolderPath = UploadFileManager.TmpFolderPath;
            // An empty TmpFolderPath falls back to ".", which GetFullPath resolves against the
            // process working directory. Trailing separators are trimmed so the equality test
            // below compares like with like.
            var baseDirectory = Path.TrimEndingDirectorySeparator(
                Path.GetFullPath(string.IsNullOrEmpty(tmpFolderPath) ? "." : tmpFolderPath));
            // Path.Combine returns subDirectory as-is when it is rooted, and GetFullPath collapses
            // "..", so the check sees the real target. Example: base /tmp/up with ../x resolves to
            // /tmp/x and throws, while fw gives /tmp/up/fw and passes.
            var currentDirectory = Path.TrimEndingDirectorySeparator(
                Path.GetFullPath(Path.Combine(baseDirectory, subDirectory)));

            // The base folder itself is accepted explicitly, because IsInsideFolder treats a
            // folder as not inside itself.
            if (currentDirectory != baseDirectory && !IsInsideFolder(baseDirectory, currentDirectory))
                throw new InvalidOperationException("Upload directory is outside the temporary folder.");

            // CreateDirectory does nothing for an existing folder and creates any missing parents.
            Directory.CreateDirectory(currentDirectory);

            var fileSection = section.AsFileSection();
            // GetFileName drops the directory part of the client-supplied name, so x/y/a.bin
            // becomes a.bin.
            var path = Path.GetFullPath(Path.Combine(currentDirectory, Path.GetFileName(fileSection.FileName)));

            // Catches names GetFileName leaves unchanged, such as "..", which resolves to the
            // parent folder. An empty name resolves to the folder itself; both cases throw.
            if (!IsInsideFolder(currentDirectory, path))
                throw new InvalidOperationException("Upload file name is not valid.");

            // FileMode.Create overwrites an existing file of the same name, and FileShare.None
            // blocks other opens while copying.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 1024))
            {
                await fileSection.FileStream.CopyToAsync(stream);
                // The returned length is discarded by the only caller in this class.
                return fileSection.FileStream.Length;
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // A separator is appended so that a sibling sharing the prefix does not count: with
            // folder /tmp/up, /tmp/up2/a fails while /tmp/up/a passes.
            var root = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
            // The strict length test means the folder itself, with or without a trailing
            // separator, is not inside. The ordinal comparison is case-sensitive whatever the file
            // system.
            return path.Length > root.Length && path.StartsWith(root, StringComparison.Ordinal);
        }

        #endregion
    }
}
