/*
 * Exposes HTTP endpoints for positioning settings such as PPP mode, heading state and offset, RTK
 * base station, RAIM mode and secondary position status, relaying each one over the RabbitMQ
 * abstraction. Reads send a Request-direction message to either the primary or the secondary GNSS
 * queue and exchange, waiting up to 10 seconds for a reply. Writes go through a SendManager,
 * addressed either to "OEM7700" or to QueueAddress.SecondaryGnss. PPP endpoints choose the target
 * from the CardType in the request body. Every other endpoint uses a fixed receiver.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Models;
using MessageQueue;
using IO;
using UIService.Utils;
using MessageQueue.Messages;
using System.Collections.Generic;

namespace UIService.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class PositionController : ControllerBase
    {
        private readonly IRabbitMessageQueue _messageQueue;
        private SendManager _sendManager;

        public PositionController(IRabbitMessageQueue messageQueue, ILogger<PositionController> logger)
        {
            _messageQueue = messageQueue;
            // Each controller instance gets its own SendManager built from the injected queue and
            // logger, so all POST actions share its send and failure-reporting logic.
            _sendManager = new SendManager(messageQueue, logger);
        }

        // GET api/position/ppp
        [HttpGet("ppp")]
        public async Task<ActionResult<string>> GetPpp()
        {
            // One message object is reused for both queries below, because the request carries no
            // payload.
            var msg = new Message(MessageDirection.Request, MessageType.Set_PPPMode, null);
            var response1 = await _messageQueue.SendAsync(msg, QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            // The reply must be JSON for a PPPModeStruct; JsonSerializer throws if it is not, and
            // then the secondary receiver is never queried.
            var gnss1 = JsonSerializer.Deserialize<PPPModeStruct>(response1);

            var response2 = await _messageQueue.SendAsync(msg, QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));
            var gnss2 = JsonSerializer.Deserialize<PPPModeStruct>(response2);
            // The list is always ordered primary first, secondary second, which matches the two
            // sequential queries above.
            var result = new List<PPPModeStruct> { gnss1, gnss2 };
            return Ok(result);
        }

        // GET api/position/headingState
        [HttpGet("headingState")]
        public async Task<ActionResult<string>> GetHeadingState()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.Set_HeadingState, null), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        // GET api/position/headingOffset
        [HttpGet("headingOffset")]
        public async Task<ActionResult<string>> GetHeadingOffset()
        {
            // Heading offset is read from the secondary GNSS queue, while heading state above is
            // read from the primary.
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.Set_HeadingOffset, null), QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        // GET api/position/rtk
        [HttpGet("rtk")]
        public async Task<ActionResult<string>> GetRtk()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.Set_BaseStation, null), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        // GET api/position/raimmode
        [HttpGet("raimmode")]
        public async Task<ActionResult<bool>> GetRaimMode()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.Get_RaimMode, null), QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        // GET api/position/secondary/status
        [HttpGet("secondary/status")]
        public async Task<ActionResult<bool>> GetSecondaryPositionStatus()
        {
            var response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.Get_Secondary_Position_Status, null), QueueAddress.SecondaryGnssQ, QueueAddress.SecondaryGnssEx, TimeSpan.FromSeconds(10));
            return Ok(response);
        }

        // POST api/position/ppp
        [HttpPost("ppp")]
        public Task<IActionResult> SetPPP([FromBody] PPPModeStruct value)
        {
            // Only the Mode field is sent; CardType is used only to pick the receiver below.
            var msg = new Message(MessageDirection.Set, MessageType.Set_PPPMode, value.Mode);
            if ( value.CardType.Equals(CardType.OEM7700))
            {
                return _sendManager.SetViaRMQ(msg, "OEM7700", 30);
            }
            else if ( value.CardType.Equals(CardType.OEM7600_1) )
            {
                // OEM7600_1 maps to the secondary GNSS address, while OEM7700 uses the literal
                // target name.
                return _sendManager.SetViaRMQ(msg, QueueAddress.SecondaryGnss, 30);
            }
            else
            {
                // The method is not async, so the failure result is wrapped in a completed task to
                // match the return type.
                return Task.FromResult<IActionResult> (_sendManager.ResponseFailed("Unexpected card!"));
            }
        }

        // POST api/position/ppp/all
        [HttpPost("ppp/all")]
        public async Task<IActionResult> SetBothPPP([FromBody] List<PPPModeStruct> value)
        {
            // Starts true so that an empty list, or a list whose entries all have other card
            // types, returns Ok without sending anything.
            var isPassed = true;
            // A failed send does not stop the loop; the remaining entries are still sent and the
            // flag only records that some send failed.
            foreach(var mode in value)
            {
                if ( mode.CardType.Equals(CardType.OEM7700))
                {
                    var result = await _sendManager.SetViaRMQ( new Message(MessageDirection.Set, MessageType.Set_PPPMode, mode.Mode), "OEM7700", 30);
                    if (!(result is OkResult || result is AcceptedResult))
                    {
                        isPassed = false;
                    }
                }
                // This is a separate if rather than an else, but because CardType cannot equal
                // both values, each entry triggers at most one send.
                if (mode.CardType.Equals(CardType.OEM7600_1))
                {
                    var result = await _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.Set_PPPMode, mode.Mode), QueueAddress.SecondaryGnss, 30);
                    if (!(result is OkResult || result is AcceptedResult))
                    {
                        isPassed = false;
                    }
                }
            }
                              
            // For example, with entries for OEM7700 returning Ok and OEM7600_1 returning anything
            // other than Ok or Accepted, isPassed becomes false and one combined failure is
            // returned.
            if(isPassed)
            {
                return Ok();
            }
            else
            {
                return _sendManager.ResponseFailed("Problem with setting PPP Mode!");
            }
        }


        // POST api/position/rtk
        [HttpPost("rtk")]
        public Task<IActionResult> SetBaseStation([FromBody] BaseStation value)
        {
            // The whole BaseStation object is sent as the payload under the GetBaseStation type
            // with Set direction.
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.GetBaseStation, value), "OEM7700", 30);
        }

        // POST api/position/headingstate
        [HttpPost("headingstate")]
        public Task<IActionResult> SetHeading([FromBody] bool value)
        {
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.Set_HeadingState, value), "OEM7700", 30);
        }

        // POST api/position/headingOffset
        [HttpPost("headingOffset")]
        public Task<IActionResult> SetHeadingOffset([FromBody] double value)
        {
            // Heading offset writes go to the secondary GNSS, matching where the GET endpoint
            // reads it.
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.Set_HeadingOffset, value), QueueAddress.SecondaryGnss, 30);
        }

        // POST api/position/raimmode
        [HttpPost("raimmode")]
        public Task<IActionResult> SetRaimMode([FromBody] bool value)
        {
            // RAIM mode uses the Get_RaimMode type with Set direction, so the direction alone
            // marks this as a write.
            return _sendManager.SetViaRMQ(new Message(MessageDirection.Set, MessageType.Get_RaimMode, value), "OEM7700", 30);
        }
    }
}
