/*
 * Wraps one RabbitMQ connection and channel for a named service: it declares the service's own
 * direct exchange and queue, consumes from it, and publishes either fire-and-forget messages or
 * requests whose replies come back on that same queue. Each request parks a TaskCompletionSource
 * in callbackMapper under its correlation ID, and ConsumerReceived completes it when a message
 * with that ID and no ReplyTo arrives. Other messages go to the onMessage handler and, when they
 * carry both headers, its result is sent back. Every use of the channel and connection happens
 * under mutex. Connect must run, through a constructor or Connect(name, config, logger), before
 * sending, and a channel shutdown tears everything down and reconnects.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using IO;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MessageQueue {
    public class MessageQueue : IRabbitMessageQueue, IDisposable {
        /// <summary>
        /// Shared by every message type here to turn JSON text into bytes and back, so both ends of
        /// a queue must use the same encoding.
        /// </summary>
        public static Encoding TextEncoding = Encoding.UTF8;
        private string _name;
        private IConnection _conn;
        private IModel _channel;
        private ILogger _logger;
        private IConfiguration _config;

        public event MessageQueueMessage onMessage;

        /// <summary>
        /// Reads the bytes as text in TextEncoding, then parses that text as JSON into T; message
        /// constructors that take a raw body use it.
        /// </summary>
        public static T Decode<T>(byte[] message) {
            string raw = TextEncoding.GetString(message);
            return JsonSerializer.Deserialize<T>(raw);
        }

        /// <summary>
        /// Pending requests keyed by correlation ID. An entry is removed by whichever comes first
        /// of the reply, cancellation, Dispose or channel shutdown, and only that one completes the
        /// task.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<string>> callbackMapper = new ConcurrentDictionary<string, TaskCompletionSource<string>>();
        /// <summary>
        /// Guards _channel and _conn, which are replaced on reconnect and used both from caller
        /// threads and from the consumer callback.
        /// </summary>
        private readonly object mutex = new object();

        public MessageQueue(string serviceName, IConfiguration config, [AllowNull] ILogger<IRabbitMessageQueue> logger = null) {
            Connect(serviceName, config, logger);
        }
        /// <summary>
        /// Leaves the queue unconnected; Connect(serviceName, config, logger) must be called once
        /// before any send, otherwise sends see a null channel.
        /// </summary>
        public MessageQueue(){
            _name = null;
        }

        public void Connect(string serviceName, IConfiguration config, [AllowNull] ILogger logger){
            if(serviceName == null)
                throw new ArgumentNullException("serviceName");
            if(config == null)
                throw new ArgumentNullException("config");
            // A non-null name means a connection was already set up, so a second call is refused.
            if(_name != null)
                throw new InvalidOperationException("MessageQueue is already started");

            _name = serviceName;
            _config = config;
            _logger = logger;
            Connect();
        }

        public void SetLogger(ILogger logger){
            _logger = logger;
        }

        /// <summary>
        /// Publishes a request and returns a task that completes with the reply body as a string.
        /// ReplyTo carries the service name, not a queue name, and the responder appends "Exchange"
        /// and "Queue" to it. The pending entry is added before publishing so that a fast reply
        /// always finds it.
        /// </summary>
        public Task<string> SendAsync<T>(T message, string queueName, string exchangeName, string correlationID, CancellationToken cancellationToken = default) {
            _logger?.LogInformation("Processing SendAsync [RMQ].");
            _logger?.LogInformation($"[RMQ] Get Info - Msg: {message}, ExName: {exchangeName}, Correction: {correlationID}.");
            lock (mutex) {
                _logger?.LogInformation($"[RMQ] Channel: {_channel}.");
                // The channel is null from a shutdown until reconnecting ends, so the call fails
                // at once instead of waiting.
                if (_channel == null) return Task.FromException<string>(new Exception("RabbitMQ Disconnected"));
                IBasicProperties props = _channel.CreateBasicProperties();
                props.CorrelationId = correlationID;
                props.ReplyTo = _name;
                _logger?.LogInformation("[RMQ] Name: " + _name + ".");
                var tcs = new TaskCompletionSource<string>();
                callbackMapper.TryAdd(correlationID, tcs);
                try {
                    _channel.BasicPublish(exchangeName, queueName, props, TextEncoding.GetBytes(JsonSerializer.Serialize<object>(message)));
                }
                catch (AlreadyClosedException ex) {
                    _logger?.LogError(ex.ToString());
                    // Removing the entry keeps callbackMapper from holding a task that can no
                    // longer be answered.
                    callbackMapper.TryRemove(correlationID, out var _);
                    return Task.FromException<string>(ex);
                }
                _logger?.LogInformation("[RMQ] Register cancellationToken.");
                // Removal by TryRemove ensures only one of cancellation and reply completes the
                // task; the registration is released once the task completes.
                var registration = cancellationToken.Register(() => {
                    if (callbackMapper.TryRemove(correlationID, out var pending))
                        pending.TrySetException(new OperationCanceledException(cancellationToken));
                });
                // Disposing the registration after any outcome keeps a long-lived token from
                // holding on to this request.
                tcs.Task.ContinueWith(_ => registration.Dispose());
                return tcs.Task;
            }
        }

        /// <summary>
        /// A fresh GUID as correlation ID keeps concurrent requests apart.
        /// </summary>
        public Task<string> SendAsync<T>(T message, string queueName, string exchangeName, CancellationToken cancellationToken = default) {
            return SendAsync(message, queueName, exchangeName, Guid.NewGuid().ToString(), cancellationToken);
        }

        /// <summary>
        /// The token source cancels after timeout, which removes the pending entry and faults the
        /// task with OperationCanceledException. A reply arriving later is dropped because its ID
        /// is no longer found; for example, with a 5 s timeout and no reply, the task faults after
        /// 5 s.
        /// </summary>
        public async Task<string> SendAsync<T>(T message, string queueName, string exchangeName, TimeSpan timeout) {
            using (var cts = new CancellationTokenSource(timeout)) {
                return await SendAsync(message, queueName, exchangeName, cts.Token);
            }
        }
        /// <summary>
        /// Fire-and-forget publish with no correlation ID or ReplyTo, so receivers treat it as a
        /// plain message; DeliveryMode 2 marks it persistent. While disconnected the message is
        /// logged and dropped, not queued.
        /// </summary>
        public void SendMessage<T>(T message, string queueName, string exchangeName) {
            string serializedMessage = JsonSerializer.Serialize<object>(message);
            byte[] body = TextEncoding.GetBytes(serializedMessage);
            lock (mutex) {
                if (_channel == null) {
                    _logger?.LogError("RabbitMQ Disconnected");
                    return;
                }
                var properties = _channel.CreateBasicProperties();
                properties.ContentType = "application/json";
                properties.DeliveryMode = 2;

                try {
                    _channel.BasicPublish(exchangeName, queueName, properties, body);
                }
                catch (AlreadyClosedException ex) {
                    _logger?.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Pending requests are failed first so no caller waits forever. Unhooking ModelShutdown
        /// before disposing the channel keeps ChannelDisconnected from firing and starting a
        /// reconnect.
        /// </summary>
        public void Dispose() {
            // Try to fail gracefully all pending callbacks
            foreach (var kv in callbackMapper) {
                kv.Value.TrySetException(new TaskCanceledException("MessageQueue disposed while waiting for response"));
            }
            callbackMapper.Clear();
            lock (mutex) {
                if (_channel != null) {
                    _channel.ModelShutdown -= ChannelDisconnected;
                    _channel.Dispose();
                    _channel = null;
                }
                if (_conn != null) {
                    _conn.Dispose();
                    _conn = null;
                }
            }
        }
        /// <summary>
        /// Blocks the calling thread and retries every second, with no limit, until the broker at
        /// Configuration:MessageBrokerHost accepts a connection. DispatchConsumersAsync is required
        /// for the AsyncEventingBasicConsumer created below.
        /// </summary>
        private void Connect() {
            ConnectionFactory factory = new ConnectionFactory {
                DispatchConsumersAsync = true,
                HostName = _config.GetSection("Configuration:MessageBrokerHost").Value,
                UserName = AccessCredentials.RabbitMQ.UserName,
                Password = AccessCredentials.RabbitMQ.Password,
            };

            while (true) {
                try {
                    lock (mutex) {
                        _conn = factory.CreateConnection();
                    }
                    break;
                } catch (BrokerUnreachableException) {
                    _logger?.LogWarning("Broker Unreachable, reconnecting");
                } catch (Exception ex) {
                    _logger?.LogWarning(ex, "Exception thrown while trying to reconnect to broker");
                }
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }

            lock (mutex) {
                _channel = _conn.CreateModel();
                string exchangeName = _name + "Exchange";
                string queueName = _name + "Queue";
                // Names are derived from the service name: "Foo" gives exchange "FooExchange" and
                // queue "FooQueue", bound with the queue name as routing key. ConsumerReceived
                // uses the same scheme to address replies. The exchange is non-durable and
                // auto-deleted; the queue is neither durable, exclusive nor auto-deleted.
                _channel.ExchangeDeclare(exchangeName, ExchangeType.Direct, false, true);
                _channel.QueueDeclare(queueName, false, false, false);
                _channel.QueueBind(queueName, exchangeName, queueName, null);
                var consumer = new AsyncEventingBasicConsumer(_channel);
                consumer.Received += ConsumerReceived;
                // autoAck is false, so ConsumerReceived acknowledges each delivery itself.
                _channel.BasicConsume(queueName, false, consumer);

                // Any shutdown of this channel, other than through Dispose, runs
                // ChannelDisconnected, which rebuilds the connection.
                _channel.ModelShutdown += ChannelDisconnected;
            }
        }

        /// <summary>
        /// Sorts deliveries by their headers. A correlation ID without ReplyTo marks a reply to one
        /// of this service's requests. Both headers mark a request that wants an answer. Anything
        /// else is a one-way message for onMessage.
        /// </summary>
        private Task ConsumerReceived(object sender, BasicDeliverEventArgs ea) {
            byte[] body = ea.Body.ToArray();
            bool hasCorrelationID = ea.BasicProperties.IsCorrelationIdPresent();
            bool needsReply = ea.BasicProperties.IsReplyToPresent();
            bool expectsReply = hasCorrelationID & needsReply;
            lock (mutex) {
                // The delivery is acknowledged before it is handled, so a handler failure does not
                // cause redelivery.
                _channel.BasicAck(ea.DeliveryTag, false);
            }
            if (hasCorrelationID && !needsReply) {
                // A reply with an unknown ID, for example one arriving after timeout or
                // cancellation, is silently discarded.
                if (callbackMapper.TryRemove(ea.BasicProperties.CorrelationId, out var tcs)) {
                    tcs.TrySetResult(TextEncoding.GetString(body));
                }
                return Task.CompletedTask;
            }
            object response = null;
            try {
                // If the handler throws or nothing subscribes, response stays null, and a request
                // still gets a reply whose body is JSON null.
                response = onMessage?.Invoke(body, expectsReply);
            } catch (Exception ex) {
                _logger?.LogError(ex, "Exception while handling RMQ request");
            }

            if (!expectsReply)
                return Task.CompletedTask;

            lock (mutex) {
                IBasicProperties props = _channel.CreateBasicProperties();
                props.ContentType = "application/json";
                props.DeliveryMode = 2;
                props.CorrelationId = ea.BasicProperties.CorrelationId;
                try {
                    // Replies carry the request's correlation ID but no ReplyTo, which is how the
                    // requester's ConsumerReceived recognises them as replies.
                    _channel.BasicPublish(ea.BasicProperties.ReplyTo + "Exchange", ea.BasicProperties.ReplyTo + "Queue", props, TextEncoding.GetBytes(JsonSerializer.Serialize(response)));

                } catch (AlreadyClosedException ex) {
                    _logger?.LogError(ex.ToString());
                }
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Pending requests fail with the shutdown reason. The channel and connection are then
        /// dropped, and Connect blocks until a new connection is made.
        /// </summary>
        private void ChannelDisconnected(object sender, ShutdownEventArgs e) {
            _logger?.LogError("Channel Disconnected - " + e.ToString());
            // Try to fail gracefully all pending callbacks
            foreach (var kv in callbackMapper) {
                kv.Value.TrySetException(new Exception(e.ToString()));
            }
            callbackMapper.Clear();
            lock (mutex) {
                _channel.Dispose();
                _channel = null;
                // The connection left by a failed channel is closed without waiting for the
                // broker's answer, which this handler's own thread would have to read.
                _conn.Abort(TimeSpan.Zero);
                _conn.Dispose();
                _conn = null;
            }
            // Connect or crash
            Connect();
        }

        /// <summary>
        /// Parses the reply string as JSON into RetType; a timeout faults the task as in the
        /// TimeSpan overload.
        /// </summary>
        public async Task<RetType> SendAsync<RetType, T>(T message, string sendQueueName, string exchangeName, TimeSpan timeout) {
            return JsonSerializer.Deserialize<RetType>(await SendAsync(message, sendQueueName, exchangeName, timeout));
        }
    }
}
