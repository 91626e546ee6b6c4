using WelteRexCommunications.Internal;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WelteRexCommunications
{
    /// <summary>
    /// Base class for managing sending of message senders
    /// </summary>
    public abstract class MessageManagerBase<OutMessage, CmdResponse, CmdIdent> : IDisposable
        where CmdIdent : IEquatable<CmdIdent>
    {
        /// <summary>
        /// Serializes commands so that only one awaits an acknowledgement at a time. Responses are
        /// matched to it by CmdIdent equality.
        /// </summary>
        public delegate void OnMessageHandler(OutMessage message);

        #region Command
        private sealed class Command
        {
            public CmdIdent ident;
            public byte[] data;
            public TaskCompletionSource<CmdResponse> completionSource;
        }
        #endregion

        private readonly object _mutex = new object();
        private readonly IClient _client;
        private Task _cmdQueue;
        private ManualResetEvent _cmdReady = new ManualResetEvent(false);
        private bool _isRunning = false;

        private List<Command> _toSend = new List<Command>();
        private Command _lastSent = null;

        /// <summary>
        /// Occurs when <see cref="OutMessage"/> arrives
        /// </summary>
        public event OnMessageHandler OnMessage;

        /// <summary>
        /// Subclasses must implement how to respond to seeing <see cref="OutMessage"/>
        /// </summary>
        protected abstract void ParseData(ReadOnlySpan<byte> data);

        /// <summary>
        /// Start message processing
        /// </summary>
        protected MessageManagerBase(IClient client)
        {
            _client = client;
            // The queue worker starts before OnData is hooked up, so sends made right after
            // construction are already queued. The flag is set before the worker starts, so a
            // Dispose that comes first is not undone by it.
            _isRunning = true;
            _cmdQueue = Task.Run(() => { ProcessQueue(); });
            client.OnData += ParseData;
        }

        /// <summary>
        /// Stop all message processing and free resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose throws rather than being ignored, because _cmdQueue is cleared at
            // the end.
            if (_cmdQueue is null)
                throw new ObjectDisposedException(nameof(MessageManagerBase<OutMessage, CmdResponse, CmdIdent>));

            _client.OnData -= ParseData;
            lock (_mutex)
            {
                _isRunning = false;
                if (_lastSent != null)
                {
                    // Pending callers see ObjectDisposedException instead of waiting forever.
                    _lastSent.completionSource.SetException(new ObjectDisposedException("Message Manager disposed while waiting for response"));
                    _lastSent = null;
                }
                foreach (var cmd in _toSend)
                {
                    cmd.completionSource.SetException(new ObjectDisposedException("Message Manager disposed while waiting for response"));
                }
                _toSend.Clear();
                // Wakes the worker so it sees _isRunning false and exits, which lets the Wait
                // below return.
                _cmdReady.Set();
            }

            _cmdQueue.Wait();
            _cmdReady.Dispose();
            _cmdQueue.Dispose();
            _cmdQueue = null;
        }

        /// <summary>
        /// Mark a provided message <see cref="OutMessage"/> is read and handle it
        /// </summary>
        protected void MessageReceived(OutMessage message)
        {
            OnMessage?.Invoke(message);
        }

        /// <summary>
        /// Mark a provided message <see cref="CmdResponse"/> is read and handle it
        /// </summary>
        protected void AcknowledgeReceived(CmdResponse response, CmdIdent ident)
        {
            lock (_mutex)
            {
                // Responses of a different kind, or arriving with nothing outstanding, are
                // dropped. Matching is by type only, so an acknowledgement must arrive in send
                // order.
                if (_lastSent is null || !ident.Equals(_lastSent.ident))
                    return;

                var waiting = _lastSent;
                _lastSent = null;

                // Calling SetResult inside the lock releases the worker, which may then need the
                // same lock. A later cancellation of this command's token finds the source
                // completed and leaves it.
                waiting.completionSource.SetResult(response);
            }
        }

        protected Task<CmdResponse> Send(byte[] data, CancellationToken cancellation, CmdIdent ident)
        {
            var cmd = new Command
            {
                ident = ident,
                data = data,
                completionSource = new TaskCompletionSource<CmdResponse>()
            };

            // Cancellation removes the command whether it is queued or in flight and fails it with
            // TimeoutException; clearing _lastSent frees the worker.
            cancellation.Register(() =>
            {
                lock (_mutex)
                {
                    if (_toSend.Contains(cmd))
                        _toSend.Remove(cmd);

                    if (ReferenceEquals(_lastSent, cmd))
                        _lastSent = null;

                    cmd.completionSource.TrySetException(new TimeoutException());
                }
            });

            lock (_mutex)
            {
                _toSend.Add(cmd);
                _cmdReady.Set();
            }

            return cmd.completionSource.Task;
        }

        protected async Task<CmdResponse> Send(Func<CancellationToken, Task<CmdResponse>> command, TimeSpan timeout, int attempts)
        {
            int count = 0;
            Exception lastError = null;
            // Zero or negative attempts means retry until success. Every exception, including a
            // failed dispose, counts as one failed try; the last one is kept as the cause.
            while (attempts <= 0 || count < attempts)
            {
                // Each attempt gets a fresh timeout; the same bytes are queued again.
                using (CancellationTokenSource tokenSource = new CancellationTokenSource(timeout))
                {
                    try
                    {
                        return await command(tokenSource.Token);
                    }
                    catch (Exception e)
                    {
                        lastError = e;
                    }
                }
                count++;
            }
            throw new Exception("Failed to send after multiple attempts", lastError);
        }

        private void ProcessQueue()
        {
            while (true)
            {
                if (!_cmdReady.WaitOne())
                    return;

                Command cmd;
                lock (_mutex)
                {
                    if (!_isRunning)
                        return;

                    if (_toSend.Count <= 0)
                    {
                        // The event is reset only when the queue is found empty under the lock, so
                        // a Set from Send is never lost.
                        _cmdReady.Reset();
                        continue;
                    }

                    cmd = _toSend[0];
                    _toSend.RemoveAt(0);

                    _lastSent = cmd;
                }

                try
                {
                    _client.Send(cmd.data);
                }
                catch (Exception e)
                {
                    // A failed send fails its command; the worker goes on with the next one.
                    lock (_mutex)
                    {
                        if (ReferenceEquals(_lastSent, cmd))
                            _lastSent = null;
                        cmd.completionSource.TrySetException(e);
                    }
                }
                try
                {
                    // Blocks until acknowledged, cancelled or disposed. The next command is not
                    // sent before then, so commands never overlap.
                    cmd.completionSource.Task.Wait();
                }
                catch (Exception)
                { } // Don't care, it failed
            }
        }
    }
}
