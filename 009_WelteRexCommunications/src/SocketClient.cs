/*
 * Keeps a TCP connection to one host and port in a background task, reconnecting after failures,
 * and passes received bytes to OnData. Connect sets _running and starts RunSocket. Each pass
 * creates a new TcpClient, raises OnConnect, and reads until the peer closes or an error occurs.
 * Send writes synchronously on the caller's thread, and Dispose stops the loop and waits for it to
 * end.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace WelteRexCommunications
{
    public class SocketClient: IDisposable, IClient
    {
        public event OnDataHandler OnData;

        public event OnConnect OnConnect;

        /// <summary>
        /// The background loop checks this on every pass, and only Connect and Dispose change it.
        /// </summary>
        private bool _running = false;

        private readonly string _host;
        private readonly int _port;
        private TcpClient _client;
        private Task _thread;

        public SocketClient(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public void Connect()
        {
            _running = true;
            _thread = Task.Run(RunSocket);
        }

        public void Send(ReadOnlySpan<byte> toSend)
        {
            // Bytes are dropped silently before the first connection or while disconnected.
            if (_client == null || !_client.Connected)
                return;
            _client.GetStream().Write(toSend);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _running = false;
                _client?.Dispose();
                // Disposing the client makes the pending read fail, and the loop then sleeps 500
                // ms before it sees _running false, so Wait can take about that long.
                _thread?.Wait();
                _thread?.Dispose();
            }
        }

        private async Task RunSocket()
        {
            // One buffer is reused for every read, so each OnData span is overwritten by the next
            // read.
            var buffer = new byte[1024];
            while(_running)
            {
                try
                {
                    using var c = _client = new TcpClient();
                    await _client.ConnectAsync(_host, _port);
                    OnConnect?.Invoke();
                    while (_running)
                    {
                        var read = await _client.GetStream().ReadAsync(buffer);
                        // Zero bytes means the peer closed. Breaking out disposes c, and the loop
                        // reconnects without the 500 ms pause.
                        if (read == 0)
                            break;
                        // Handler exceptions are logged and do not drop the connection.
                        try
                        {
                            OnData?.Invoke(new ReadOnlySpan<byte>(buffer, 0, read));
                        } catch (Exception e)
                        {
                            Console.WriteLine("Exception in SocketClient.RunSocket: " + e.Message);
                        }
                    }
                } catch (SocketException)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));
                    continue;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));
                    continue;
                }
            }
        }
    }
}
