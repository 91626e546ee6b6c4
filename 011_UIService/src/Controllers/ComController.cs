/*
 * Exposes an HTTP API under api/Com that reads and changes the serial ports, output streams,
 * network ports, NMEA formatting, LAN, Trinav and PTP settings of the receiver cards. Each request
 * is turned into a Message and routed over the shared message queue to one or more backends: the
 * primary and secondary GNSS services, the Systems service, the Moxa card service, the LBand
 * service and the Pcadl service. Reads await a string reply with SendAsync. Most writes go through
 * SendManager.SetViaRMQ, whose IActionResult is returned to the caller. Several endpoints first
 * ask whether secondary positioning is active or a Moxa card or UHF is installed, and those
 * answers decide which queues are contacted and which ports are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Models;
using UIService.Utils;
using static Models.NmeaTalker;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Message = MessageQueue.Messages.Message;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Stream = Models.Stream;

namespace UIService.Controllers
{
    /// <summary>
    /// Each action maps one HTTP verb and sub-route to queue traffic. It holds no state between
    /// requests beyond the two injected collaborators.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class ComController : ControllerBase
    {
        /// <summary>
        /// Shared by the read endpoints, the private probes and SetSerialPort for direct
        /// request/reply traffic. The same instance also backs _sendManager.
        /// </summary>
        private readonly IRabbitMessageQueue _messageQueue;
        /// <summary>
        /// Built here rather than injected, so it uses exactly the queue and logger this controller
        /// received. Write endpoints rely on its SetViaRMQ result and on ResponseFailed for error
        /// replies.
        /// </summary>
        private readonly SendManager _sendManager;

        /// <summary>
        /// Both fields are assigned from the same messageQueue, so direct sends and SendManager
        /// sends go over one connection object.
        /// </summary>
        public ComController(IRabbitMessageQueue messageQueue, ILogger<ComController> logger)
        {
            _messageQueue = messageQueue;
            _sendManager = new SendManager(messageQueue, logger);
        }
        #region Get

        [HttpGet("nmea/precision")]
        public async Task<ActionResult<string>> GetNmeaPrecision()
        {
            // The reply is passed through unchanged as the response body. No parsing or validation
            // happens here, and the 10 second timeout bounds how long the HTTP request can wait.
            string result =
                await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetNmeaPrecision),
                    QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(result);
        }

        [HttpGet("nmea/dqi")]
        public async Task<ActionResult<string>> GetNmeaDqi()
        {
            string result =
                await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetNmeaDqi),
                    QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(result);
        }

        [HttpGet("nmea/talker")]
        public async Task<ActionResult<int>> GetNmeaTalker()
        {
            // Ok wraps the raw reply text as received, whatever the declared ActionResult type
            // says.
            var result =
                await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetNmeaTalker),
                    QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(result);
        }

        /// <summary>
        /// The route value is bound to the Port enum. The port number then selects which backend
        /// owns the port: a secondary-GNSS port, a Moxa card port, or anything else on the primary
        /// GNSS.
        /// </summary>
        [HttpGet("serial/{port}")]
        public async Task<ActionResult<string>> GetSerialPort(Port port)
        {
            // PrimaryGnss: 1 | Moxa: 10 to 16 | SecondaryGnss: 5
            switch (port)
            {
                case Port.COM5:
                {
                    var response = await _messageQueue.SendAsync(
                        new Message(MessageDirection.Request, MessageType.GetSerialPort, port),
                        QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));
                    // The secondary GNSS reports line settings but not the protocol. The protocol
                    // is taken from the Systems list below when that list has an entry for the
                    // same port.
                    var gnss2 = JsonSerializer.Deserialize<SerialPort>(response);

                    var list =
                        await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetSerialPort),
                            QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
                    var systems = JsonSerializer.Deserialize<List<SerialPort>>(list);
                    // Find returns null when Systems does not list the port. In that case the
                    // protocol reported by the GNSS service is kept.
                    var systemsGnss2 = systems.Find(p => p.Port.Equals(gnss2.Port));
                    if (systemsGnss2 != null)
                    {
                        gnss2.Protocol = systemsGnss2.Protocol;
                    }

                    return Ok(gnss2);
                }
                // Every port in the range from Moxa1 up to but not including MoxaEmulator matches
                // here; the reply is the requested port's entry of the card list.
                case Port moxaPort when moxaPort >= Port.ICOM1 && moxaPort < Port.MoxaEmulator:
                {
                    var moxaListResult =
                        await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetSerialPort),
                            QueueAddress.MoxaQ, QueueAddress.MoxaEx, TimeSpan.FromSeconds(10));
                    var moxaList = JsonSerializer.Deserialize<List<SerialPort>>(moxaListResult);

                    // The Moxa service returns its whole card list and this picks the requested
                    // entry. When the port is absent, Find yields null and that null is what is
                    // returned.
                    return Ok(moxaList.Find(p => p.Port == moxaPort));
                }
                default:
                {
                    // Same two-step merge as the COM5 branch, but the port settings come from the
                    // primary GNSS queue.
                    var res = await _messageQueue.SendAsync(
                        new Message(MessageDirection.Request, MessageType.GetSerialPort, port),
                        QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
                    var response = JsonSerializer.Deserialize<SerialPort>(res);

                    var list =
                        await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetSerialPort),
                            QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
                    var systems = JsonSerializer.Deserialize<List<SerialPort>>(list);
                    var systemsResponse = systems.Find(p => p.Port.Equals(response.Port));
                    if (systemsResponse != null)
                    {
                        response.Protocol = systemsResponse.Protocol;
                    }

                    return Ok(response);
                }
            }
        }

        /// <summary>
        /// Builds one combined port list in a fixed order: primary GNSS ports, then secondary GNSS
        /// ports when secondary positioning is active, then Moxa ports when a card is installed.
        /// Protocols come from the Systems service wherever it lists the same port.
        /// </summary>
        [HttpGet("serial")]
        public async Task<ActionResult<string>> GetSerialPorts()
        {
            // get GNSS ports
            var result = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetSerialPort),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            // The Systems list is fetched once and reused for both the primary and the secondary
            // lists below.
            var gnssPortList = JsonSerializer.Deserialize<List<SerialPort>>(result);

            // get protocols from system ports
            var systemsResult = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetSerialPort),
                QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
            var systemList = JsonSerializer.Deserialize<List<SerialPort>>(systemsResult);
            // Entries are changed in place. Ports missing from the Systems list keep whatever
            // protocol the GNSS service sent.
            foreach (var port in gnssPortList)
            {
                var systemPort = systemList.Find(p => p.Port.Equals(port.Port));
                if (systemPort != null)
                {
                    port.Protocol = systemPort.Protocol;
                }
            }

            // This probe deserializes the secondary GNSS reply strictly, so a reply that is not a
            // JSON boolean makes this whole request fail.
            var positioning = await IsSecondaryPositioningActive();
            if (positioning)
            {
                // remove COM4
                gnssPortList.Remove(gnssPortList.Find(s => s.Port.Equals(Port.COM4)));

                // The secondary ports replace COM4 in the combined list, so a client never sees
                // COM4 twice.
                var secondaryResult = await _messageQueue.SendAsync(
                    new Message(MessageDirection.Request, MessageType.GetSerialPort),
                    QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));
                var secondaryList = JsonSerializer.Deserialize<List<SerialPort>>(secondaryResult);
                foreach (var port in secondaryList)
                {
                    var system = systemList.Find(p => p.Port.Equals(port.Port));
                    if (system != null)
                    {
                        port.Protocol = system.Protocol;
                    }
                }

                gnssPortList.AddRange(secondaryList);
            }

            // IsMoxaInstalled treats any reply that does not parse as a boolean as "not
            // installed", so the Moxa ports are then left out silently.
            var containsMoxa = await IsMoxaInstalled();
            if (containsMoxa)
            {
                var moxaListResult =
                    await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetSerialPort),
                        QueueAddress.MoxaQ, QueueAddress.MoxaEx, TimeSpan.FromSeconds(10));
                var moxaList = JsonSerializer.Deserialize<List<SerialPort>>(moxaListResult);

                // Only a count above seven triggers the trim, and it always drops the final entry
                // whatever port that entry holds. For example, a list of eight loses its eighth
                // item, while a list of seven or fewer is kept whole.
                if (moxaList.Count > 7)
                {
                    // remove COM17 (Moxa emulator)
                    moxaList.Remove(moxaList.Last());
                }

                gnssPortList.AddRange(moxaList);
            }

            return Ok(gnssPortList);
        }

        /// <summary>
        /// Merges stream setups the same way GetSerialPorts merges ports: primary first, then
        /// secondary in place of COM4 when secondary positioning is active.
        /// </summary>
        [HttpGet("stream")]
        public async Task<ActionResult<string>> GetStreams()
        {
            // get GNSS ports
            var gnssPortList =
                await _messageQueue.SendAsync(
                    new Message(MessageDirection.Request, MessageType.GetStreamSetup),
                    QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            // After this step Options still holds whatever the deserializer produced for the
            // untyped field. The loop further down turns it into a typed option object.
            var streams = JsonSerializer.Deserialize<List<Stream>>(gnssPortList);

            bool positioning = await IsSecondaryPositioningActive();
            if (positioning)
            {
                // remove COM4
                streams.Remove(streams.Find(s => s.Port.Equals(Port.COM4)));

                var streamsListResult =
                    await _messageQueue.SendAsync(
                        new Message(MessageDirection.Request, MessageType.GetStreamSetup),
                        QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));
                var streamsList = JsonSerializer.Deserialize<List<Stream>>(streamsListResult);

                streams.AddRange(streamsList);
            }

            // Each stream whose type carries options is re-read into a concrete options class, so
            // the serialized response exposes its fields. Other types keep Options as it came.
            foreach (Stream stream in streams)
            {
                // All four NMEA-like output types share the StreamNMEA shape of sentences plus
                // rate.
                if (stream.Type == Stream.Data.SECONDARY_NMEA_OUT || stream.Type == Stream.Data.LBandNMEA ||
                    stream.Type == Stream.Data.NMEA_OUT || stream.Type == Stream.Data.INS_OUT)
                {
                    // The option's text form is parsed again with System.Text.Json. This relies on
                    // ToString returning the raw JSON of the untyped value.
                    stream.Options = JsonSerializer.Deserialize<StreamNMEA>(stream.Options.ToString());
                }

                if (stream.Type == Stream.Data.IMU)
                {
                    stream.Options = JsonSerializer.Deserialize<StreamIMU>(stream.Options.ToString());
                }
            }

            return Ok(streams);
        }

        /// <summary>
        /// Chooses a single backend for one port and returns its reply text unchanged, without the
        /// protocol merge used for serial ports.
        /// </summary>
        [HttpGet("stream/{port}")]
        public async Task<ActionResult<string>> GetOneStream(Port port)
        {
            // COM4 is answered by the secondary GNSS only while secondary positioning is active.
            // Otherwise it falls through to the primary query at the end.
            if (port.Equals(Port.COM4))
            {
                var positioning = await IsSecondaryPositioningActive();
                if (positioning)
                {
                    // COM4 = Secondary Positioning
                    var resultSecondary =
                        await _messageQueue.SendAsync(
                            new Message(MessageDirection.Request, MessageType.GetStreamSetup, port),
                            QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));

                    return Ok(resultSecondary);
                }
            }

            // COM5 always goes to the secondary GNSS here, without the activity check that
            // SetStream and SetSerialPort apply.
            if (port.Equals(Port.COM5))
            {
                var resultSecondary =
                    await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetStreamSetup, port),
                        QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));

                return Ok(resultSecondary);
            }

            // Every other port, and COM4 when secondary positioning is inactive, is read from the
            // primary GNSS.
            var resultPrimary =
                await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetStreamSetup, port),
                    QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));

            return Ok(resultPrimary);
        }

        [HttpGet("network")]
        public async Task<ActionResult<string>> GetNetworkPorts()
        {
            // This request waits up to 60 seconds, unlike the 10 seconds most reads allow.
            string result = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetNetworkPort),
                    QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(60));
            
            return Ok(result);
        }


        [HttpGet("network/{port}")]
        public async Task<ActionResult<string>> GetNetworkPort(Port port)
        {
            string result = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetNetworkPort, port),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));

            return Ok(result);
        }

        [HttpGet("trinav")]
        public async Task<ActionResult<string>> GetTrinav()
        {
            string result = await _messageQueue.SendAsync(
                new Message(MessageDirection.Request, MessageType.GetTrinavConfiguration),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(result);
        }

        [HttpGet("lan")]
        public async Task<ActionResult<string>> GetLan1()
        {
            // The LAN read allows 65 seconds before the queue gives up.
            string response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetLan1),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(65));
            return Ok(response);
        }
        
        [HttpGet("moxa/installed")]
        public async Task<ActionResult<bool>> GetMoxaInstalled()
        {
            // Returns the raw reply string, whereas the private IsMoxaInstalled parses the same
            // reply into a bool.
            string response = await _messageQueue
                .SendAsync(new Message(MessageDirection.Request, MessageType.GetMOXAInstalled), QueueAddress.MoxaQ,
                    QueueAddress.MoxaEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        [HttpGet("ptp")]
        public async Task<ActionResult<bool>> GetPtpMode()
        {
            // Like the other PTP reads, this passes the primary GNSS reply text straight through.
            var result = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetPtpMode),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(result);
        }

        [HttpGet("ptp/profile")]
        public async Task<ActionResult<int>> GetPtpProfile()
        {
            var result = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetPtpProfile),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(result);
        }

        [HttpGet("ptp/status")]
        public async Task<ActionResult<int>> GetPtpStatus()
        {
            var result = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetPtpStatus),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(result);
        }

        [HttpGet("ptp/timescale")]
        public async Task<ActionResult<int>> GetPtpTimescale()
        {
            var result = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetPtpTimescale),
                QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(result);
        }
        #endregion
        #region Set

        /// <summary>
        /// Writes are sent with MessageDirection.Response and the matching Get message type. The
        /// same pattern appears in every Set endpoint of this controller.
        /// </summary>
        [HttpPost("nmea/precision")]
        public async Task<IActionResult> SetNmeaPrecion([FromBody] int value)
        {
            var msg = new Message(MessageDirection.Response, MessageType.GetNmeaPrecision, value);
            // Both cards are sent the same message at once. The keys only label the two tasks so
            // their results can be read back individually.
            var taskList = new Dictionary<string, Task<IActionResult>>
            {
                {"OEM7700", _sendManager.SetViaRMQ(msg, "OEM7700")},
                {"OEM7600_1", _sendManager.SetViaRMQ(msg, QueueAddress.SecondaryGnss)}
            };
            // After WhenAll completes, reading .Result does not block. If either SetViaRMQ task
            // faults, WhenAll rethrows before any result is inspected.
            await Task.WhenAll(taskList.Select(t => t.Value));
            IActionResult taskPrimary = taskList["OEM7700"].Result;
            IActionResult taskSecondary = taskList["OEM7600_1"].Result;
            // The write counts as successful only when both cards answer with an OkResult or
            // AcceptedResult. Any other result type from either card produces the generic failure
            // reply.
            if ((taskPrimary is OkResult || taskPrimary is AcceptedResult) &&
                (taskSecondary is OkResult || taskSecondary is AcceptedResult))
            {
                return Ok();
            }

            return _sendManager.ResponseFailed("Problem with card responses!");
        }

        [HttpPost("nmea/dqi")]
        public async Task<IActionResult> SetNmeaDqi([FromBody] int value)
        {
            // Same dual-card fan-out and success rule as SetNmeaPrecion, but carrying the DQI
            // value.
            var msg = new Message(MessageDirection.Response, MessageType.GetNmeaDqi, value);
            var taskList = new Dictionary<string, Task<IActionResult>>
            {
                {"OEM7700", _sendManager.SetViaRMQ(msg, "OEM7700")},
                {"OEM7600_1", _sendManager.SetViaRMQ(msg, QueueAddress.SecondaryGnss)}
            };
            await Task.WhenAll(taskList.Select(t => t.Value));
            IActionResult taskPrimary = taskList["OEM7700"].Result;
            IActionResult taskSecondary = taskList["OEM7600_1"].Result;
            if ((taskPrimary is OkResult || taskPrimary is AcceptedResult) &&
                (taskSecondary is OkResult || taskSecondary is AcceptedResult))
            {
                return Ok();
            }

            return _sendManager.ResponseFailed("Problem with card responses!");
        }

        [HttpPost("nmea/talker")]
        public async Task<IActionResult> SetNmeaTalker([FromBody] NmeaTalkerID value)
        {
            // Same dual-card fan-out as the precision and DQI setters, with the NmeaTalkerID value
            // as payload.
            var msg = new Message(MessageDirection.Response, MessageType.GetNmeaTalker, value);
            var taskList = new Dictionary<string, Task<IActionResult>>
            {
                {"OEM7700", _sendManager.SetViaRMQ(msg, "OEM7700")},
                {"OEM7600_1", _sendManager.SetViaRMQ(msg, QueueAddress.SecondaryGnss)}
            };
            await Task.WhenAll(taskList.Select(t => t.Value));
            IActionResult taskPrimary = taskList["OEM7700"].Result;
            IActionResult taskSecondary = taskList["OEM7600_1"].Result;
            if ((taskPrimary is OkResult || taskPrimary is AcceptedResult) &&
                (taskSecondary is OkResult || taskSecondary is AcceptedResult))
            {
                return Ok();
            }

            return _sendManager.ResponseFailed("Problem with card responses!");
        }

        /// <summary>
        /// Change Port Protocol
        /// </summary>
        /// <param name="value">New configuration object</param>
        /// <returns>200 OK if it's success, when receiver and os have different configuration (Protocol) or error</returns>
        [HttpPost("serial")]
        public async Task<IActionResult> SetSerialPort([FromBody] SerialPort value)
        {
            // The probe runs before any validation because its answer gates COM5 here and the
            // extra COM4 send further down.
            bool isSecondaryPositioning = await IsSecondaryPositioningActive();

            if (value.Port.Equals(Port.COM5) && !isSecondaryPositioning)
            {
                return _sendManager.ResponseFailed("Port is unavailable! Secondary Positioning inactive!");
            }

            // The same message object is reused for every backend below, so all of them receive
            // identical settings.
            var msg = new Message(MessageDirection.Response, MessageType.GetSerialPort, value);

            // Moxa card ports are handed off entirely to SendManager. None of the read-compare
            // logic below runs for them.
            if (value.Port >= Port.ICOM1 && value.Port < Port.MoxaEmulator)
            {
                return await _sendManager.SetViaRMQ(msg, "Moxa");
            }

            //Port 5 == Secondary, Port 1 == Primary
            string queue = value.Port.Equals(Port.COM5)
                ? QueueAddress.SecondaryGnssQ
                : QueueAddress.PrimaryGnssQ;
            // COM5 is the only port routed to the secondary GNSS, and every other port goes to the
            // primary.
            string exchange = value.Port.Equals(Port.COM5)
                ? QueueAddress.SecondaryGnssEx
                : QueueAddress.PrimaryGnssEx;

            // The current settings are read before the change is sent. The later comparison needs
            // the old baud rate, framing and protocol, and reading afterwards would compare the
            // new values with themselves.
            var response = await _messageQueue
                .SendAsync(new Message(MessageDirection.Request, MessageType.GetSerialPort, value.Port), queue,
                    exchange, TimeSpan.FromSeconds(10));
            var currentSerialPort = JsonSerializer.Deserialize<SerialPort>(response);

            //Get protocols
            var protocolResult =
                await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetSerialPort),
                    QueueAddress.SystemsQ, QueueAddress.SystemsEx, TimeSpan.FromSeconds(10));
            var portList = JsonSerializer.Deserialize<List<SerialPort>>(protocolResult);
            // The protocol is not reported by the GNSS, so it is copied from the Systems list when
            // that list has the port. Otherwise it stays as received.
            var currentProtocol = portList.Find(p => p.Port == currentSerialPort.Port);
            if (currentProtocol != null)
            {
                currentSerialPort.Protocol = currentProtocol.Protocol;
            }

            // The write gets 30 seconds because the backend applies the setting and reports back,
            // rather than just answering a read.
            string res = await _messageQueue.SendAsync(msg, queue, exchange, TimeSpan.FromSeconds(30));
            // Both flags start true, so they only matter when COM4 triggers the extra sends below.
            var auxCom4 = true;
            var gnss2 = true;
            // COM4 settings are also pushed to the LBand service, and its CommandResponse.Success
            // must hold for the write to count.
            if (value.Port.Equals(Port.COM4))
            {
                var lband = await _messageQueue.SendAsync(msg, QueueAddress.LBandQ, QueueAddress.LBandEx,
                    TimeSpan.FromSeconds(30));
                auxCom4 = JsonConvert.DeserializeObject<CommandResponse>(lband).Success;
            }
            // With secondary positioning active, COM4 is additionally mirrored to the secondary
            // GNSS. That is a second send when COM4 is not the port the queue above targeted.
            if (isSecondaryPositioning)
            {
                if (value.Port.Equals(Port.COM4))
                {
                    var secondary = await _messageQueue.SendAsync(msg, QueueAddress.SecondaryGnssQ,
                        QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(30));
                    gnss2 = JsonConvert.DeserializeObject<CommandResponse>(secondary).Success;
                }
            }

            var resp = JsonConvert.DeserializeObject<CommandResponse>(res);
            // Every contacted backend must report success. Otherwise the primary or secondary
            // response's Message is returned through ResponseFailed, even when it was LBand or the
            // secondary mirror that failed.
            if (resp.Success && auxCom4 && gnss2)
            {
                // The Systems service is told about the new settings with a one-way send after
                // success. Nothing waits for a reply, so its outcome does not affect the status
                // returned.
                _messageQueue.SendMessage(msg, QueueAddress.SystemsQ, QueueAddress.SystemsEx);
                
                // So soon as back from Gnss OK response, check if Port has been actively changed
                if (resp.WorkDone) // WorkDone == Existed Serial Port
                {
                    return Ok();
                }

                // For example, keeping the baud rate, data bits, parity and stop bits but
                // switching the protocol yields 206. Any change to a line setting yields 202
                // instead.
                if (
                    // port is same
                    currentSerialPort.Baudrate == value.Baudrate &&
                    currentSerialPort.Databits == value.Databits &&
                    currentSerialPort.Parity == value.Parity &&
                    currentSerialPort.Stopbits == value.Stopbits &&

                    // protocol is different
                    currentSerialPort.Protocol != value.Protocol
                )
                {
                    // status code 206 indicate that feature works but we need to reboot to apply the changes
                    return new AcceptedResult {StatusCode = 206};
                }

                // Plain 202 when the GNSS did not flag WorkDone and the change is not a
                // protocol-only change.
                return Accepted();
            }

            return _sendManager.ResponseFailed(resp.Message);
        }

        /// <summary>
        /// Validation runs in a fixed order: COM5 needs secondary positioning, COM6 must not be
        /// taken by UHF, and Moxa ports first get a UDP network port. Only then does the switch
        /// build the stream message for the requested type.
        /// </summary>
        [HttpPost("stream")]
        public async Task<IActionResult> SetStream([FromBody] StreamConfiguration value)
        {
            bool secPosActive = await IsSecondaryPositioningActive();

            if (value.Port == Port.COM5 && !secPosActive)
            {
                return _sendManager.ResponseFailed("Port is unavailable! Secondary Positioning is inactive!");
            }

            // The UHF probe runs only for COM6, because the && short-circuits for every other
            // port.
            if (value.Port == Port.COM6 && await IsUhfInstalled())
            {
                return _sendManager.ResponseFailed("UHF is active on COM6!");
            }

            // Moxa ports reach the stream switch only after a network port has been configured on
            // the primary GNSS. The SetViaRMQ result of that step is discarded, so its failure
            // does not stop the stream setup.
            if (value.Port >= Port.ICOM1 && value.Port < Port.MoxaEmulator && await IsMoxaInstalled())
            {
                var ip = string.Empty;
                // Only these output types get a non-empty endpoint. All other types send an empty
                // string as the endpoint.
                if (value.Type == Stream.Data.NMEA_OUT || value.Type == Stream.Data.GnssASCII ||
                    value.Type == Stream.Data.NMEA_OUT || value.Type == Stream.Data.RtkNMEA ||
                    value.Type == Stream.Data.HeadingNMEA || value.Type == Stream.Data.INS_OUT ||
                    value.Type == Stream.Data.LBandNMEA
                )
                {
                    ip = "192.168.2.93";
                }

                // The socket number follows the port's offset from ICOM1. ICOM1 gets "3001", and
                // the port three positions after ICOM1 gets "3004".
                await _sendManager.SetViaRMQ(
                    new Message(MessageDirection.Response, MessageType.GetNetworkPort,
                        new NetworkPort
                        {
                            Port = value.Port, Protocol = NetworkPort.NetworkProtocol.UDP, Endpoint = ip,
                            Socket = (3001 + (value.Port - Port.ICOM1)).ToString()
                        }),
                    QueueAddress.PrimaryGnss);
            }

            // Each branch rebuilds a fresh Stream with only the fields that type needs, so
            // unexpected option fields from the client are not forwarded.
            switch (value.Type)
            {
                case Stream.Data.IMU:
                {
                    // A missing options object is rejected with 400 before the JToken cast, which
                    // requires the bound Options to be a Newtonsoft JToken.
                    if (value.Options == null)
                        return BadRequest("Missing IMU configuration options");

                    // Only the model is copied into the new options object, and a model of None is
                    // treated the same as missing options.
                    var imu = ((JToken) value.Options).ToObject<StreamIMU>();
                    if (imu.Model == StreamIMU.ModelType.None)
                        return BadRequest("Missing IMU configuration options");

                    return await _sendManager.SetViaRMQ(
                        new Message(MessageDirection.Response, MessageType.GetStreamSetupIMU,
                            new Stream {Port = value.Port, Type = Stream.Data.IMU, Options = new StreamIMU {Model = imu.Model}}),
                        "OEM7700");
                }
                case Stream.Data.NMEA_OUT:
                {
                    if (value.Options == null)
                        return BadRequest("Missing NMEA configuration options");

                    var json = ((JToken) value.Options).ToObject<StreamNMEA>();
                    // A rate of zero or a null sentence list is rejected. An empty sentence list
                    // still passes this check.
                    if (json.Rate == 0 || json.Sentences == null)
                        return BadRequest("Missing NMEA configuration options");
                    var msg = new Message(MessageDirection.Response, MessageType.GetStreamSetupNMEA,
                        new Stream {Port = value.Port, Type = Stream.Data.NMEA_OUT, Options = new StreamNMEA {Sentences = json.Sentences, Rate = json.Rate}});
                    // For COM4 the LBand service gets the same NMEA setup first. Its result is
                    // ignored, and only the primary card's result is returned.
                    if (value.Port == Port.COM4)
                    {
                        await _sendManager.SetViaRMQ(msg, QueueAddress.LBand);
                    }

                    return await _sendManager.SetViaRMQ(msg, "OEM7700");
                }
                case Stream.Data.SECONDARY_NMEA_OUT:
                {
                    // Secondary-positioning NMEA is accepted only on COM4 or COM5. COM5 has
                    // already been checked for active secondary positioning at the top.
                    if (value.Port != Port.COM5 && value.Port != Port.COM4)
                    {
                        return _sendManager.ResponseFailed(
                            $"Wrong port! {value.Port} is not expected for Secondary Positioning NMEA!");
                    }

                    if (value.Options == null)
                        return BadRequest("Missing NMEA configuration options");

                    var json = ((JToken) value.Options).ToObject<StreamNMEA>();
                    if (json.Rate == 0 || json.Sentences == null)
                        return BadRequest("Missing NMEA configuration options");

                    var msg = new Message(MessageDirection.Response, MessageType.GetStreamSetupNMEA,
                        new Stream {Port = value.Port, Type = Stream.Data.SECONDARY_NMEA_OUT, Options = new StreamNMEA{Sentences = json.Sentences, Rate = json.Rate}});
                    // The secondary GNSS result is discarded. The caller sees only the outcome of
                    // the primary card that follows.
                    await _sendManager.SetViaRMQ(msg, QueueAddress.SecondaryGnss);

                    return await _sendManager.SetViaRMQ(msg, "OEM7700");
                }
                case Stream.Data.INS_OUT:
                {
                    if (value.Options == null)
                        return BadRequest("Missing INS output configuration options");

                    var json = ((JToken) value.Options).ToObject<StreamNMEA>();
                    // Unlike the other NMEA branches, the rate is not checked here, so a rate of 0
                    // is forwarded as given.
                    if (json.Sentences == null)
                        return BadRequest("Missing INS output configuration options");

                    var msg = new Message(MessageDirection.Response, MessageType.GetStreamSetupINS,
                        new Stream {Port = value.Port, Type = Stream.Data.INS_OUT, Options = new StreamNMEA{Sentences = json.Sentences, Rate = json.Rate}});
                    // An INS output on COM4 goes only to LBand and its result is returned
                    // directly, so the primary card is not contacted for COM4.
                    if (value.Port == Port.COM4)
                    {
                        return await _sendManager.SetViaRMQ(msg, QueueAddress.LBand);
                    }

                    return await _sendManager.SetViaRMQ(msg, "OEM7700");
                }
                case Stream.Data.LBandNMEA:
                {
                    if (value.Options == null)
                        return BadRequest("Missing OTHER configuration options");

                    // Same rate and sentence checks as NMEA_OUT, but the message type is
                    // GetStreamSetupLBand.
                    var json = ((JToken) value.Options).ToObject<StreamNMEA>();
                    if (json.Rate == 0 || json.Sentences == null)
                        return BadRequest("Missing OTHER configuration options");
                    
                    var msg = new Message(MessageDirection.Response, MessageType.GetStreamSetupLBand,
                        new Stream {Port = value.Port, Type = Stream.Data.LBandNMEA, Options = new StreamNMEA {Sentences = json.Sentences, Rate = json.Rate}});
                    if (value.Port == Port.COM4)
                    {
                        await _sendManager.SetViaRMQ(msg, QueueAddress.LBand);
                    }

                    return await _sendManager.SetViaRMQ(msg, "OEM7700");
                }
                case Stream.Data.NONE:
                {
                    // Clearing a stream sends a GetStreamSetup message with no options.
                    var msg = new Message(MessageDirection.Response, MessageType.GetStreamSetup,
                        new Stream {Port = value.Port, Type = Stream.Data.NONE, Options = null});
                    // While secondary positioning owns COM4 and COM5, clearing either goes only to
                    // the secondary GNSS. COM5 with secondary positioning inactive never gets
                    // here, since it was rejected at the top.
                    if (secPosActive && (value.Port.Equals(Port.COM4) || value.Port.Equals(Port.COM5)))
                    {
                        return await _sendManager.SetViaRMQ(msg, QueueAddress.SecondaryGnss);
                    }

                    // Without secondary positioning, clearing COM4 also clears it on LBand, and
                    // the primary card's result is what gets returned.
                    if (value.Port.Equals(Port.COM4))
                    {
                        await _sendManager.SetViaRMQ(msg, QueueAddress.LBand);
                    }

                    return await _sendManager.SetViaRMQ(msg, "OEM7700");
                }
                default:
                {
                    // Any other stream type is sent without options. For COM4 the LBand service is
                    // updated first and its result is ignored.
                    var msg = new Message(MessageDirection.Response, MessageType.GetStreamSetup,
                        new Stream {Port = value.Port, Type = value.Type, Options = null});
                    if (value.Port.Equals(Port.COM4))
                    {
                        await _sendManager.SetViaRMQ(msg, QueueAddress.LBand);
                    }

                    return await _sendManager.SetViaRMQ(msg, "OEM7700");
                }
            }
        }

        [HttpPost("network")]
        public async Task<IActionResult> SetNetworkPort([FromBody] NetworkPort value)
        {
            // The network port object is forwarded unchanged to the primary card, with no
            // validation here.
            return await _sendManager.SetViaRMQ(
                new Message(MessageDirection.Response, MessageType.GetNetworkPort, value), "OEM7700");
        }

        [HttpPost("trinav")]
        public Task<IActionResult> SetTrinav([FromBody] Trinav value)
        {
            // Returns SetViaRMQ's task directly instead of awaiting it. The same pattern is used
            // by the LAN and PTP setters below.
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Response, MessageType.GetTrinavConfiguration, value), "OEM7700");
        }

        [HttpPost("lan")]
        public Task<IActionResult> SetLan1([FromBody] Lan value)
        {
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Response, MessageType.GetLan1, value), "OEM7700");
        }


        [HttpPost("ptp")]
        public Task<IActionResult> SetPtpMode([FromBody] bool value)
        {
            // PTP mode, profile and timescale each go as a single value to the primary card, and
            // each returns SetViaRMQ's outcome as is.
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Response, MessageType.GetPtpMode, value), "OEM7700");
        }

        [HttpPost("ptp/profile")]
        public Task<IActionResult> SetPtpProfile([FromBody] int value)
        {
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Response, MessageType.GetPtpProfile, value), "OEM7700");
        }
        
        [HttpPost("ptp/timescale")]
        public Task<IActionResult> SetPtpTimescale([FromBody] int value)
        {
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Response, MessageType.GetPtpTimescale, value), "OEM7700");
        }
        #endregion

        /// <summary>
        /// The reply is parsed as a boolean string. Any reply that fails to parse gives false
        /// rather than an error.
        /// </summary>
        private async Task<bool> IsMoxaInstalled()
        {
            var response = await _messageQueue
                .SendAsync(new Message(MessageDirection.Request, MessageType.GetMOXAInstalled), QueueAddress.MoxaQ,
                    QueueAddress.MoxaEx,
                    TimeSpan.FromSeconds(10));
            // bool.TryParse leaves the out value false when parsing fails, including for a null
            // reply.
            bool.TryParse(response, out var isMoxaInstalled);

            return isMoxaInstalled;
        }
        
        /// <summary>
        /// Asks the Pcadl queue using the GetMOXAInstalled message type and reads the reply as an
        /// integer setting.
        /// </summary>
        private async Task<bool> IsUhfInstalled()
        {
            var response = await _messageQueue
                .SendAsync(new Message(MessageDirection.Request, MessageType.GetMOXAInstalled), QueueAddress.PcadlQ,
                    QueueAddress.PcadlEx,
                    TimeSpan.FromSeconds(10));
            int.TryParse(response, out var uhfConfig);

            // For example, a reply of "2" gives true, while "0", null or non-numeric text all
            // leave uhfConfig at 0 and give false.
            return uhfConfig != 0;
        }


        private async Task<bool> IsSecondaryPositioningActive()
        {
            var response = await _messageQueue
                .SendAsync(new Message(MessageDirection.Request, MessageType.GetSercomActive),
                    QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));
            // Unlike the other two probes, this parse is strict. A null reply makes Deserialize
            // throw, and non-boolean JSON raises a JsonException that fails the calling request.
            return JsonSerializer.Deserialize<bool>(response);
        }
    }
}
