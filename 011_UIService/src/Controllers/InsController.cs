/*
 * Exposes HTTP endpoints for reading and writing INS settings by relaying each request as a
 * message over the RabbitMQ abstraction. Reads send a Request-direction message straight to the
 * primary GNSS queue and exchange and hand the raw reply back unchanged. Writes send a
 * Set-direction message through a SendManager aimed at the "OEM7700" target and return whatever
 * action result it produces. Each write reuses the same MessageType as the matching read and
 * differs only in direction.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using MessageQueue;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using UIService.Utils;
using MessageQueue.Messages;
using IO;
using Models;

namespace UIService.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class InsController : ControllerBase
    {
        /// <summary>
        /// Used directly by the GET endpoints; the same instance is also handed to the SendManager,
        /// so reads and writes share one queue connection.
        /// </summary>
        private readonly IRabbitMessageQueue _messageQueue;
        private SendManager _sendManager;

        public InsController(IRabbitMessageQueue messageQueue, ILogger<InsController> logger)
        {
            _messageQueue = messageQueue;
            // A new SendManager is built for each controller instance and wraps the injected queue
            // and logger, giving every POST action the same send-and-report behaviour.
            _sendManager = new SendManager(messageQueue, logger);
        }

        // GET api/ins/offset
        [HttpGet("offset")]
        public async Task<ActionResult<string>> GetInsOffset()
        {
            // Waits up to 10 seconds for the primary GNSS reply and returns it unparsed inside a
            // 200 response.
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetIns_Offset, null), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        // GET api/ins/rotation
        [HttpGet("rotation")]
        public async Task<ActionResult<string>> GetInsRotation()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetIns_Rotation, null), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        // GET api/ins/heave/filter
        [HttpGet("heave/filter")]
        public async Task<ActionResult<int>> GetInsHeaveFilter()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.GetIns_HeaveFilter, null), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        // POST api/ins/rotation
        [HttpPost("rotation")]
        public Task<IActionResult> SetINSRotation([FromBody] INSRotation value)
        {
            // Uses the GetIns_Rotation type with Set direction; the direction, not the type name,
            // marks this as a write, and 30 is passed to SetViaRMQ alongside the target.
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.GetIns_Rotation, value), "OEM7700", 30);
        }

        // POST api/ins/offset
        [HttpPost("offset")]
        public Task<IActionResult> SetINSOffset([FromBody] INSTranslation value)
        {
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.GetIns_Offset, value), "OEM7700", 30);
        }

        /// <summary>
        /// Takes an array but reads only its first two entries; with fewer than two, indexing
        /// throws, and any extra entries are ignored.
        /// </summary>
        [HttpPost("offsets")]
        public async Task<IActionResult> SetINSOffsets([FromBody] INSTranslation[] value)
        {
            // The two sends run one after the other, and the second is sent even if the first did
            // not succeed.
            var offset0 = await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.GetIns_Offset, value[0]), "OEM7700", 30);
            var offset1 = await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.GetIns_Offset, value[1]), "OEM7700", 30);

            // Counts a send as successful only if SetViaRMQ returned OkResult or AcceptedResult;
            // both must succeed, otherwise a single failure response is returned for the pair.
            if ((offset0 is OkResult || offset0 is AcceptedResult) && (offset1 is OkResult || offset1 is AcceptedResult))
            {
                return Ok();
            }
            else
            {
                return _sendManager.ResponseFailed("Problem with setting offset!");
            }
        }

        // POST api/ins/reset
        [HttpPost("reset")]
        public Task<IActionResult> ResetINS()
        {
            // Reset carries no payload, so only the message type tells the receiver what to do.
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.ResetIns, null), "OEM7700", 30);
        }

        // POST api/ins/heave/filter
        [HttpPost("heave/filter")]
        public Task<IActionResult> SetInsHeaveFilter([FromBody] int value)
        {
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.GetIns_HeaveFilter, value), "OEM7700", 30);
        }

        // POST api/ins/leverarm/calibration
        [HttpPost("leverarm/calibration")]
        public Task<IActionResult> SetLeverArmCalibration([FromBody] LeverArmCalibration value)
        {
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.GetCaliOffset, value), "OEM7700", 30);
        }
    }
}
