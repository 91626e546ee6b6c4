/*
 * Wraps a single ClientWebSocket that sends any value as UTF-8 JSON in one binary frame.
 * SetupConnection must run before StartConnection, because the URL starts empty and new Uri
 * rejects an empty string. Send drops messages with a warning while the socket is not open, and
 * aborts the socket when sending fails. Reconnect swaps in a fresh socket and connects again.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace MessageQueue.WebSocket
{
    public class WebSocketClient<LoggerCategoryName> : IWebSocketClient, IDisposable
    {
        private bool _disposed;
        private string _url;
        private ClientWebSocket _wsClient;
        private readonly ILogger<LoggerCategoryName> _logger;

        public WebSocketClient(ILogger<LoggerCategoryName> logger)
        {
            _logger = logger;
            _url = string.Empty;
            _wsClient = new ClientWebSocket();
            // Reconnect repeats this setting on each replacement socket.
            _wsClient.Options.KeepAliveInterval = TimeSpan.FromSeconds(50);
        }

        public bool IsDisconnected()
        {
            // Every state but Open counts as disconnected, including None before the first connect
            // and Aborted after a failed send.
            return _wsClient.State != WebSocketState.Open;
        }

        public async Task Send<T>(T data)
        {
            if (!IsDisconnected())
            {
                try
                {
                    var jsonMessage = JsonSerializer.Serialize(data);
                    var message = Encoding.UTF8.GetBytes(jsonMessage);
                    // endOfMessage is true, so the whole payload goes out as one complete binary
                    // message.
                    await _wsClient.SendAsync(new ArraySegment<byte>(message, 0, message.Length), WebSocketMessageType.Binary, true, CancellationToken.None);
                }
                catch (Exception)
                {
                    _logger?.LogWarning("Exception during sending message to WebSocket! - Reconnection");
                    // The exception is swallowed; the socket is left Aborted, so later sends take
                    // the else branch until Reconnect replaces it.
                    _wsClient.Abort();
                    _logger?.LogWarning("Message does not sent because " + _url + " is disconnected!");
                }
            }
            else
            {
                _logger?.LogWarning("Message does not sent because " + _url + " is disconnected!");
            }
        }

        public void SetupConnection(string url)
        {
            _url = url;
        }

        public async Task StartConnection()
        {
            _logger?.LogInformation("Start WebSocket connection with url: " + _url);
            try
            {
                await _wsClient.ConnectAsync(new Uri(_url), CancellationToken.None);

                _logger?.LogInformation($"WebSocket communication status: {_wsClient.State}");
            }
            catch
            {
                _logger?.LogWarning("Communication stopped, reconnection in progress!");
                // This blocks the calling thread for three seconds before the exception is
                // rethrown.
                Thread.Sleep(TimeSpan.FromSeconds(3));
                throw;
            }
        }

        public async Task Reconnect(Exception ex)
        {
            _logger?.LogInformation("WebSocket reconnection due to exception! \n" + ex?.Message);
            // A ClientWebSocket can connect only once, so a new instance is needed.
            _wsClient.Dispose();
            _wsClient = new ClientWebSocket();
            _wsClient.Options.KeepAliveInterval = TimeSpan.FromSeconds(50);

            await StartConnection();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (!_disposed)
            {
                if (disposing)
                {
                    _wsClient.Dispose();
                }

                _disposed = true;
            }
        }
    }
}
