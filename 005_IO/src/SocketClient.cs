/*
 * Keeps a TCP connection to one host and port on a background task, reconnecting after each close
 * or failure, and passes received bytes to OnData subscribers. connect starts the loop. Dispose
 * clears running and disposes the current TcpClient, which ends a pending read, then waits for the
 * loop to finish. Send writes only while a connection is up.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace IO
{
    public class SocketClient : IDisposable, IClient
    {
        private readonly string host;
        private readonly int port;
        private bool running;
        private TcpClient client;
        private Task thread;

        public SocketClient(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public void connect()
        {
            this.running = true;
            this.thread = Task.Run(() => RunSocket());
        }

        /// <summary>
        /// The stored task runs until this loop ends, so Dispose waits for it.
        /// </summary>
        private async Task RunSocket()
        {
            // One 1024-byte buffer is reused for every read, so each OnData span is overwritten by
            // the next read.
            var buffer = new byte[1024];

            while(this.running)
            {
                try
                {
                    using(this.client = new TcpClient())
                    {
                        await this.client.ConnectAsync(this.host, this.port);

                        onConnect?.Invoke();

                        while(this.running)
                        {
                            var length = await this.client.GetStream().ReadAsync(buffer);
                            // A zero-length read means the peer closed; the using disposes the
                            // client and the outer loop reconnects at once, without the 500 ms
                            // pause.
                            if(length == 0)
                                break;

                            // Without this catch, a handler exception would reach the outer catch
                            // and force a reconnect.
                            try
                            {
                                OnData?.Invoke(new ReadOnlySpan<byte>(buffer, 0, length));
                            }
                            catch(Exception error)
                            {
                                Console.WriteLine("Exception in SocketClient.RunSocket: " + error.Message);
                            }
                        }
                    }
                }
                catch(SocketException)
                {
                    // Connection was closed
                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                }
                catch(Exception)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                }
            }
        }

        public void Dispose()
        {
            this.running = false;
            this.client?.Dispose();
            this.thread.Wait();
            this.thread.Dispose();
        }

        public void Send(ReadOnlySpan<byte> toSend)
        {
            // Data sent while disconnected is dropped, and the caller gets no error.
            if(this.client == null || !this.client.Connected)
                return;

            this.client.GetStream().Write(toSend);
        }

        public event OnDataDelegate OnData;
        public event OnConnect onConnect;
    }
}
