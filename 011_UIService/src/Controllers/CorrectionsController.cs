/*
 * Exposes HTTP endpoints that read and change correction-source settings (RTK, L-band beams, HDR,
 * MF, UHF, SBAS, NTRIP) by relaying messages over RabbitMQ to the services that own each receiver
 * card. Read endpoints build a READ Message and await _messageQueue.SendAsync with a
 * queue/exchange pair and a timeout, then return the reply string as-is or after JSON
 * deserialization. Several reads ask both the L-band and primary GNSS queues at once and merge the
 * replies in that order. Write endpoints wrap the request body in a WRITE Message and return
 * whatever IActionResult SendManager.SetViaRMQ produces, and two of them issue a second send after
 * the first.
 */
using System;
using System.Collections.Generic;
using MessageQueue;
using System.Linq;
using System.Threading.Tasks;
using IO;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using MessageQueue.Messages;
using Models;
using static Models.LBandBeam;
using UIService.Utils;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace UIService.Controllers
{
    /// <summary>
    /// The [controller] token resolves from the class name, so every route below sits under
    /// api/Corrections.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class CorrectionsController : ControllerBase
    {
        /// <summary>
        /// Used directly by all GET endpoints, which wait on a reply string from the target queue.
        /// </summary>
        private readonly IRabbitMessageQueue _messageQueue;

        /// <summary>
        /// Built once per controller instance from the same queue and logger, and used by every
        /// POST endpoint to send writes and turn the outcome into an HTTP result.
        /// </summary>
        private SendManager _sendManager;

        public CorrectionsController(IRabbitMessageQueue messageQueue
                                    ,Microsoft.Extensions.Logging.ILogger<CorrectionsController> logger)
        {
            //Sets the local copy of the messageQueue to have access to the rabbit methods
            _messageQueue = messageQueue;
            // Shares the injected queue with the reads, so reads and writes go through the same
            // RabbitMQ connection object.
            _sendManager = new SendManager(messageQueue, logger);

        }

        //Gets RTK info from the system
        [HttpGet("rtk")]
        public async Task<ActionResult<bool>> GetRtkConfig()
        {
            
            var message = new Message(MessageDirection.READ, MessageType.RTK_LOCK_GET);
            
            // Waits up to 10 seconds for the primary GNSS service and returns its reply string
            // unparsed.
            string val =  await _messageQueue.SendAsync<Message>(message, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, System.TimeSpan.FromSeconds(10));

            return Ok(val);
        }

        /// <summary>
        /// Gets the Lband beam from the system
        /// </summary>
        /// <returns>List of beam settings for both the primary and optional lband cards</returns>
        [HttpGet("lband/beam")]
        public async Task<ActionResult<List<LBandBeam_Beam>>> GetLBandBeam()
        {
            var message = new Message(MessageDirection.READ, MessageType.LBAND_BEAM_GET);

             // Both sends start before anything is awaited, so the two cards are queried
             // concurrently and the same message object goes to each queue, each with a 240-second
             // timeout.
             var tasks = new List<Task<string>>
                         {
                             _messageQueue.SendAsync<Message>(message, QueueAddress.LBandQ, QueueAddress.LBandEx, System.TimeSpan.FromSeconds(240)),
                             _messageQueue.SendAsync<Message>(message, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, System.TimeSpan.FromSeconds(240))
                         };

            // If either send faults, WhenAll rethrows and no partial list is returned.
            await Task.WhenAll(tasks);

            // Each reply holds one beam, and index 0 is always the L-band reply, so the list is
            // ordered L-band card first, then primary GNSS card.
            var beams = new List<LBandBeam_Beam>
                        {
                            JsonSerializer.Deserialize<LBandBeam_Beam>(tasks[0].Result),
                            JsonSerializer.Deserialize<LBandBeam_Beam>(tasks[1].Result),
                        };
            return Ok(beams);
        }

        /// <summary>
        /// Get the HDR values from the system
        /// </summary>
        /// <returns>List of configured hdr modes for both lband and primary card</returns>
        [HttpGet("hdr")]
        public async Task<ActionResult<List<HdrMode>>> GetHdrMode()
        {
            var message = new Message(MessageDirection.READ, MessageType.HDR_MODE_GET);

            var tasks = new List<Task<string>>
                        {
                            _messageQueue.SendAsync<Message>(message, QueueAddress.LBandQ, QueueAddress.LBandEx, TimeSpan.FromSeconds(240)),
                            _messageQueue.SendAsync<Message>(message, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(240))
            };     

            await Task.WhenAll(tasks);

            // Each card replies with a list of modes, so the replies are concatenated rather than
            // wrapped; with two modes from each card the result has four entries, L-band ones
            // first.
            var hdr = new List<HdrMode>();
            hdr.AddRange(JsonSerializer.Deserialize<List<HdrMode>>(tasks[0].Result));
            hdr.AddRange(JsonSerializer.Deserialize<List<HdrMode>>(tasks[1].Result));   

            return Ok(hdr);
        }

        [HttpGet("lband/userbeam")]
        public async Task<ActionResult<List<UserBeam>>> GetUserBeam()
        {

            var message = new Message(MessageDirection.READ, MessageType.USER_BEAM_GET);
            var tasks = new List<Task<string>>
                        {
                            _messageQueue.SendAsync<Message>(message, QueueAddress.LBandQ, QueueAddress.LBandEx, TimeSpan.FromSeconds(240)),
                            _messageQueue.SendAsync<Message>(message, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(240))
            };     

            await Task.WhenAll(tasks);

            // Same concurrent query as the beam read, with one UserBeam per card, L-band first.
            var userBeam = new List<UserBeam>
                           {
                               JsonSerializer.Deserialize<UserBeam>(tasks[0].Result),
                               JsonSerializer.Deserialize<UserBeam>(tasks[1].Result)
            };

            return Ok(userBeam);
        }

        [HttpGet("mf/tune")]
        public async Task<IActionResult> GetMfTuning()
        {
            // The reply from the Hemisphere service is returned as the raw string, not
            // deserialized.
            var message =  await  _messageQueue.SendAsync<Message>(
                                                 new Message(MessageDirection.READ, 
                                                     MessageType.MF_TUNE_GET), 
                                                 QueueAddress.HemisphereQ,
                                                 QueueAddress.HemisphereEx,
                                                 System.TimeSpan.FromSeconds(10));
            return Ok(message);
        }

        [HttpGet("mf/mode")]
        public async Task<ActionResult<string>> GetMfMode()
        {
            var message = await _messageQueue.SendAsync<Message>(
                new Message(MessageDirection.READ, 
                    MessageType.MF_OPERATING_MODE_GET), 
                QueueAddress.HemisphereQ, 
                QueueAddress.HemisphereEx, 
                System.TimeSpan.FromSeconds(10));

            return Ok(message);
        }

        [HttpGet("mf/frequency")]
        public async Task<ActionResult<string>> GetMfFrequency()
        {
            var message = await _messageQueue.SendAsync<Message>(
                                                new Message(MessageDirection.READ, 
                                                    MessageType.MF_FREQUENCY_GET), 
                                                QueueAddress.HemisphereQ,
                                                QueueAddress.HemisphereEx, 
                                                System.TimeSpan.FromSeconds(10));
            return Ok(message);
        }

        [HttpGet("mf/installed")]
        public async Task<ActionResult<int>> GetMfInstalled()
        {

            // int.TryParse leaves installed at 0 when the reply is not a number, so an unreadable
            // reply reads as 0.
            int.TryParse(await _messageQueue.SendAsync<Message>(
                                                 new Message(MessageDirection.READ,
                                                     MessageType.HW_INSTALLSTATE_GET),
                                                QueueAddress.HemisphereQ,
                                                QueueAddress.HemisphereEx,
                                                System.TimeSpan.FromSeconds(10)), out var installed);

            // Only a nonzero hardware state triggers the second query, which asks the router for
            // the state of the MARINE7000_LICENSE model id.
            if (installed != 0)
            {
                int.TryParse(await _messageQueue.SendAsync<Message>(
                        new Message(MessageDirection.READ,
                            MessageType.HW_INSTALLSTATE_GET,
                            ModelId.MARINE7000_LICENSE),
                        QueueAddress.RouterQ,
                        QueueAddress.RouterEx,
                        System.TimeSpan.FromSeconds(10)),
                    out var result);

                // Collapses the router answer to two values: for example, Hemisphere "3" and
                // router "0" returns 1, router "2" returns 2, and Hemisphere "0" returns 0 without
                // asking the router. An unparseable router reply also counts as 0 and gives 1.
                if (result == 0)
                {
                    installed = 1;
                }
                else
                {
                    installed = 2;
                }
            }

            return Ok(installed);
        }

        [HttpGet("uhf/channel")] 
        public async Task<ActionResult<List<UHFChannel>>> GetUhfChannel()
        {
            // Returns the whole channel list from the Pcadl service as the raw reply string, with
            // a 20-second timeout.
            var message = await _messageQueue.SendAsync<Message>(
                new Message(MessageDirection.READ, 
                    MessageType.UHF_CHANNEL_GET), 
                QueueAddress.PcadlQ, 
                QueueAddress.PcadlEx, 
                System.TimeSpan.FromSeconds(20));
           
            return Ok(message);
        }

        [HttpGet("uhf/channel/{num}")]
        public async Task<ActionResult<UHFChannel>> GetUhfChannel(int num)
        {
            var message = await _messageQueue.SendAsync<Message>(
                new Message(MessageDirection.READ, MessageType.UHF_CHANNEL_GET), 
                QueueAddress.PcadlQ, 
                QueueAddress.PcadlEx, 
                TimeSpan.FromSeconds(20));

            // Fetches the full list, then filters locally, because the request message carries no
            // channel number.
            var channelList = JsonSerializer.Deserialize<List<UHFChannel>>(message);
            
            // List.Find yields null when no channel has that number, so that case returns a null
            // body rather than a 404.
            return Ok(channelList.Find(x => x.Channel == num));
        }

        [HttpGet("uhf/installed")]
        public async Task<ActionResult<int>> GetUhfInstalled()
        {
            var message = await _messageQueue.SendAsync<Message>(
                                                 new Message(MessageDirection.READ, 
                                                     MessageType.HW_INSTALLSTATE_GET), 
                                                     QueueAddress.PcadlQ,
                                                     QueueAddress.PcadlEx,
                                                     System.TimeSpan.FromSeconds(10));

            // A non-numeric reply becomes 0 because TryParse sets the out value to 0 on failure.
            int.TryParse(message, out int val);
            return Ok(val);
        }

        [HttpGet("uhf/params")]
        public async Task<ActionResult<UHFParameters>> GetUhfParams()
        {
            // UHF radio parameters come back as the unparsed reply string.
            var message = await _messageQueue.SendAsync<Message>(
                new Message(MessageDirection.READ, 
                    MessageType.UHF_PARAMETERS_GET), 
                QueueAddress.PcadlQ, 
                QueueAddress.PcadlEx, 
                System.TimeSpan.FromSeconds(10));

            return Ok(message);
        }

        [HttpGet("uhf/tune")]
        public async Task<ActionResult<int>> GetUhfTune()
        {
            // The current UHF tune value from Pcadl is returned unparsed, despite the int result
            // type.
            var message = await _messageQueue.SendAsync<Message>
                (new Message(MessageDirection.READ, 
                    MessageType.UHF_TUNE_GET), 
                    QueueAddress.PcadlQ, 
                    QueueAddress.PcadlEx, 
                    System.TimeSpan.FromSeconds(10));

            return Ok(message);
        }

        [HttpGet("sbas")]
        public async Task<ActionResult<bool>> GetSbasControl()
        {
            // SBAS state is read from the primary GNSS service and passed through as the reply
            // string.
            var message = await _messageQueue.SendAsync<Message>(
                new Message(MessageDirection.READ, 
                    MessageType.SBAS_CONTROL_GET), 
                QueueAddress.PrimaryGnssQ, 
                QueueAddress.PrimaryGnssEx, 
                System.TimeSpan.FromSeconds(10));

            return Ok(message);
        }

        [HttpGet("ntrip")]
        public async Task<ActionResult<string>> GetNtripMode()
        {

            // NTRIP setting and, below, NTRIP status both come from the primary GNSS queue with
            // 10-second timeouts.
            var message = await _messageQueue.SendAsync<Message>(
                new Message(MessageDirection.READ, 
                    MessageType.NTRIP_GET), 
                    QueueAddress.PrimaryGnssQ, 
                    QueueAddress.PrimaryGnssEx, 
                    System.TimeSpan.FromSeconds(10));

            return Ok(message);
        }

        [HttpGet("ntrip/status")]
        public async Task<ActionResult<int>> GetNtripStatus()
        {

            var message = await _messageQueue.SendAsync<Message>(
                new Message(MessageDirection.READ, 
                    MessageType.NTRIP_STATUS), 
                    QueueAddress.PrimaryGnssQ, 
                    QueueAddress.PrimaryGnssEx, 
                    System.TimeSpan.FromSeconds(10));

            return Ok(message);
        }

        [HttpPost("rtk")]
        public Task<IActionResult> SetRtk([FromBody] bool value)
        {
            // Sends the bool under the RTK_LOCK_GET message type. The target is given as the
            // literal "OEM7700" rather than a QueueAddress constant, and resolving it is left to
            // SendManager.
            return _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.RTK_LOCK_GET,
                value),
            "OEM7700",
            30);
        }

        // GNSS

        [HttpPost("ntrip")]
        public Task<IActionResult> SetNtrip([FromBody] bool value)
        {
            // Same pattern as SetRtk: the bool is sent under the NTRIP_GET type to "OEM7700".
            return _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,  
                MessageType.NTRIP_GET,
                value),
            "OEM7700",
            30);
        }

        // LBAND
        [HttpPost("lband/beam")]
        public async Task<IActionResult> SetLBandBeam([FromBody] LBandBeam_Beam value)
        {
            // An OEM7700 card routes to the primary GNSS service, and any other card type routes
            // to the L-band service.
            var queue = value.CardType == CardType.OEM7700 ? QueueAddress.PrimaryGnss : QueueAddress.LBand;
            
            // handle auto beam requests
            var beam = value.Beam.ToUpper();
            // Upper-casing first lets "auto", "Automatic" and "a" all match. An auto request sends
            // an empty string as the payload instead of a beam name.
            if (beam == "AUTO" || beam == "AUTOMATIC" || beam == "A")
            {
                return await _sendManager.SetViaRMQ(new Message(
                    MessageDirection.WRITE,
                    MessageType.LBAND_BEAM_GET,
                    string.Empty),
                queue,
                30);
            }
           
           // Non-auto beams are sent upper-cased, so "emea" goes out as "EMEA".
           return await _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.LBAND_BEAM_GET,
                beam),
            queue,
            30);
        }

        [HttpPost("lband/userbeam")]
        public async Task<IActionResult> SetUserBeam([FromBody] UserBeam value)
        {
            // Same routing rule as the beam write: OEM7700 goes to primary GNSS, everything else
            // to L-band.
            var queue = value.CardType == CardType.OEM7700 ? QueueAddress.PrimaryGnss : QueueAddress.LBand;

            // Only Bitrate, Frequency and CardType are copied into a fresh UserBeam, so no other
            // property from the request body reaches the card.
            return await _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.USER_BEAM_GET,
                new UserBeam()
                        {
                            Bitrate = value.Bitrate,
                            Frequency = value.Frequency,
                            CardType = value.CardType
                        }),
            queue,
            30);
        }

        /// <summary>
        /// Sends the HDR settings to the selected card
        /// </summary>
        /// <param name="value">HDR object{CardType card, int mode, bool Stripping, bool DataPolarity} </param>
        /// <returns></returns>
        [HttpPost("hdr")]
        public async Task<IActionResult> SetHDR([FromBody] HdrMode value)
        {
            //Set the correct queue and exchange
            var queue = value.CardType == CardType.OEM7700 ? QueueAddress.PrimaryGnss : QueueAddress.LBand;

            // Unlike the user beam write, the whole HdrMode body is forwarded unchanged.
            return await _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.HDR_MODE_SET,
                value),
            queue,
            30);
        }

        [HttpPost("sbas")]
        public Task<IActionResult> SetSBAS([FromBody] bool value)
        {
            return _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.SBAS_CONTROL_GET,
                value),
            "OEM7700",
            30);
        }

        [HttpPost("mf/tune")]
        public async Task<IActionResult> MFTune([FromBody] MfTuning value)
        {
            // An empty mode gets a 400 before indexing its first character below.
            if (value.OperatingMode.Length == 0)
            {
                return BadRequest("An operating mode must be entered");
            }

            // Dispatches on the first character only, so any mode starting with A/a or M/m passes,
            // and everything else is rejected.
            switch (value.OperatingMode[0])
            {
                case 'A':
                case 'a':
                    // The comparison is exact and case-sensitive: "Automatic" and "A" become
                    // "Auto", while "auto" or "AUTO" are forwarded as typed.
                    if (value.OperatingMode.Equals("Automatic") || value.OperatingMode.Equals("A"))
                    {
                        value.OperatingMode = "Auto";
                    }
                    break;
                case 'M':
                case 'm':
                    // Manual modes need a frequency in the inclusive range 283.5 to 325.0; 283.4
                    // is rejected, while 283.5 and 325.0 are accepted. Auto modes skip this check.
                    if (value.Frequency < 283.5 || value.Frequency > 325.0)
                    {
                        return BadRequest("MF Frequency must be between 283.5 and 325.0");
                    }
                    break;
                default:
                    return BadRequest("Unknown Operating Mode");
            }

            // The possibly rewritten MfTuning object is sent to the Hemisphere service under the
            // MF_TUNE_GET type.
            return await _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.MF_TUNE_GET,
                value),
            QueueAddress.Hemisphere,
            30);
        }

        /// <summary>
        /// Writes the MARINE7000_LICENSE install status to the router (2 when enabling, 0 when
        /// disabling), then sends the bool to OEM7700.
        /// </summary>
        [HttpPost("mf/status")]
        public async Task<IActionResult> MfStatus([FromBody] bool status)
        {
            // set router to authorized
            _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.HW_INSTALLSTATE_GET,
                new InstallationStatus()
                        {
                            Id = ModelId.MARINE7000_LICENSE,
                            Status = status ? 2 : 0
                        }),
            QueueAddress.Router,
            30);

            // The HTTP response reflects only this OEM7700 write.
            return await _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.MF_INSTALL_SET,
                status),
            "OEM7700",
            30);
        }

        /// <summary>
        /// Writes the UHF install state first to the radio service as an int (2 for true, 1 for
        /// false), then to OEM7700 as the raw bool.
        /// </summary>
        [HttpPost("uhf/status")]
        public async Task<IActionResult> UhfStatus([FromBody] bool status)
        {
            // A radio card that was not updated answers the request.
            var radio = await _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.HW_INSTALLSTATE_SET,
                (status == true ? 2 : 1)),
            QueueAddress.Pcadl,
            30);
            // Only a BadRequestObjectResult from the radio step stops the sequence; any other
            // result, including other error types, goes on to the OEM7700 write.
            if (radio is BadRequestObjectResult)
                return radio;

            // The OEM7700 service receives the bool itself, not the 2/1 code sent to the radio.
            return await _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.HW_INSTALLSTATE_SET,
                status),
            "OEM7700",
            30);
        }

        [HttpPost("uhf/tune")]
        public Task<IActionResult> SetUhfTune([FromBody] int value)
        {
           // The int tune value goes to the Pcadl service under the UHF_TUNE_GET type, with no
           // range check here.
           return _sendManager.SetViaRMQ(new Message(
                MessageDirection.WRITE,
                MessageType.UHF_TUNE_GET,
                value),
            QueueAddress.Pcadl,
            30);
        }
    }
}
