/*
 * Declares a callback signature for handling a delivered RabbitMQ message: its raw body bytes, an
 * expectsReply flag, and the delivery event arguments.
 */
using RabbitMQ.Client.Events;

namespace MessageQueue
{
    public delegate void MessageQueueMessage1(byte[] message, bool expectsReply, BasicDeliverEventArgs arg);
}
