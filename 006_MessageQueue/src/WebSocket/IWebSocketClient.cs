/*
 * Contract for a client that stores a URL, connects, sends typed data, reconnects and reports
 * disconnection.
 */
using System;
using System.Threading.Tasks;

namespace MessageQueue.WebSocket
{
    public interface IWebSocketClient
    {
        void SetupConnection(string url);

        Task Send<T>(T data);

        Task StartConnection();

        Task Reconnect(Exception ex);

        bool IsDisconnected();
    }
}
