/*
 * API controller that receives an IRabbitMessageQueue through constructor injection and keeps it
 * for its handlers.
 */
using Microsoft.AspNetCore.Mvc;

namespace UIService.Controllers
{
    /// <summary>
    /// The [controller] token becomes "Router", giving the route api/Router.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class RouterController : ControllerBase
    {
        private readonly MessageQueue.IRabbitMessageQueue _messageQueue;

        public RouterController(MessageQueue.IRabbitMessageQueue messageQueue)
        {
            _messageQueue = messageQueue;
        }
    }
}
