/*
 * Sends commands over the message queue and turns the replies into HTTP results for controllers
 * that create this class with the shared queue and a logger. Command replies are parsed as
 * CommandResponse and mapped to 200, 202, 502 or 507; the receiver info request returns a queue
 * message built from its reply instead.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using IO;
using MessageQueue;
using MessageQueue.Messages;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Models;
using Newtonsoft.Json;


namespace UIService.Utils
{
    public class SendManager : ControllerBase
    {
        private readonly IRabbitMessageQueue _messageQueue;
        private readonly ILogger _logger;

        public SendManager(IRabbitMessageQueue messageQueue, ILogger logger)
        {
            _messageQueue = messageQueue;
            _logger = logger;
        }

        /// <summary>
        /// The queue and exchange names derive from card: the default "OEM7700" sends to
        /// "OEM7700Queue" on "OEM7700Exchange".
        /// </summary>
        public async Task<IActionResult> SetViaRMQ<T>(T message, string card = "OEM7700", int timeoutSeconds = 30)
        {
            // Variables
            CommandResponse parsed = null;
            var failedStatusCode = 502; // Bad Gateway
            _logger?.LogInformation("Processing SetViaRMQ.");
            _logger?.LogInformation($@"Msg: {message}
Card: {card}
Timeout: {timeoutSeconds}");

            // Send
            string response = await _messageQueue.SendAsync<T>(message, card + "Queue", card + "Exchange", TimeSpan.FromSeconds(timeoutSeconds));
            _logger?.LogInformation("Response SetViaRMQ: " + response);

            // Parse
            if (response != null)
            {
                // A null reply skips parsing, so parsed stays null and the method falls through to
                // a 502 with no message.
                parsed = JsonConvert.DeserializeObject<CommandResponse>(response);
                if (parsed.Success)
                {
                    _logger?.LogInformation($"SetViaRMQ - done correctly.");
                    // WorkDone true gives 200 OK; a successful reply without work done gives 202
                    // Accepted.
                    if (parsed.WorkDone)
                        return Ok();
                    else
                        return Accepted();
                }
            }

            // Failed
            if (parsed?.Message != null && parsed.Message.Contains("Maximum output messages exceeded"))
                failedStatusCode = 507; // Insufficient Storage
            _logger?.LogInformation("Bad message SetViaRMQ: " + parsed?.Message);
            // Returns 502 by default, or 507 when the reply's message reports that maximum output
            // messages were exceeded; the reply message, possibly null, becomes the body.
            return new BadRequestObjectResult(parsed?.Message) { StatusCode = failedStatusCode };
        }
        public async Task<IMessage> GetWelteRexFactoryReset()
        {
            // Variables
            _logger?.LogInformation("Processing WelteRex factory reset.");

            // Send
            string response = await _messageQueue.SendAsync(new Message(MessageDirection.Request, MessageType.WelteRexInfoRequest),
                                                            QueueAddress.PrimaryGnssQ, QueueAddress.PrimaryGnssEx, TimeSpan.FromSeconds(5));
            _logger?.LogInformation("WelteRex factory reset (rxinfo): {0}", response);
            // A null or empty reply throws, so callers never get a response message without
            // receiver info.
            if (response == null || response == string.Empty)
                throw new Exception("Could not get RxInfo");

            // Parse
            var rxInfo = System.Text.Json.JsonSerializer.Deserialize<RxInfo>(response);

            _logger?.LogInformation("WelteRex factory reset - done.");
            // Only the LbandOnly flag of the receiver info is carried back, wrapped as a response
            // message.
            return new Message(MessageDirection.Response, MessageType.WelteRexInfoResponse, rxInfo.LbandOnly);
        }
        public BadRequestObjectResult ResponseFailed(string msg)
        {
            // Gives the same 502 result that SetViaRMQ uses for a failed reply, with the given
            // text as the body.
            return new BadRequestObjectResult(msg) { StatusCode = 502 };
        }
    }
}
