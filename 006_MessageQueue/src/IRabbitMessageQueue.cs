/*
 * Contract for a message queue. Callers set a logger and subscribe to onMessage to receive raw
 * message bytes. They send typed messages to a queue through an exchange, either without waiting,
 * or awaiting a string reply or a reply of a caller-chosen type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace MessageQueue
{
    /// <summary>
    /// Handlers get the raw message body and a flag telling them whether the sender expects a
    /// reply, and they return an object.
    /// </summary>
    public delegate object MessageQueueMessage(byte[] message, bool expectsReply);

    public interface IRabbitMessageQueue
    {
        event MessageQueueMessage onMessage;

        void SetLogger(ILogger logger);

        void SendMessage<T>(T message, string queueName, string exchangeName);

        Task<string> SendAsync<T>(T message, string sendQueueName, string exchangeName, CancellationToken cancellationToken = default(CancellationToken));

        Task<string> SendAsync<T>(T message, string sendQueueName, string exchangeName, TimeSpan timeout);

        /// <summary>
        /// RetType lets the caller get the reply as a typed value instead of a string, within the
        /// given timeout.
        /// </summary>
        Task<RetType> SendAsync<RetType, T>(T message, string sendQueueName, string exchangeName, TimeSpan timeout);
    }
}
