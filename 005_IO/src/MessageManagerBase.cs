using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IO
{
    /// <SUMMARY>
    /// This class represents a Message Manager. A message manager can send and recieve messages on a client. Message managers in this code are implemented in a way where they can send out one message at a time. 
    /// </SUMMARY>
    public abstract class MessageManagerBase<OutMessage, CmdResponse, CmdIdent> : IDisposable
        where CmdIdent : IEquatable<CmdIdent>
    {
        /// <summary>Represents a method called when a message is recieved.</summary>
        public delegate void OnMessageDelegate(OutMessage message);

        /// <summary>This event is called every time a message is received.</summary>
        public event OnMessageDelegate OnMessage;

        /// <summary>
        /// Written by the queue task and by Dispose; Dispose changes it under the mutex, and the
        /// loop reads it under the mutex.
        /// </summary>
        private bool running;
        private Command lastSent;
        private List<Command> toSend = new List<Command>();
        private object mutex = new object();
        /// <summary>
        /// Signalled while commands are waiting or when disposal starts; the queue task resets it
        /// only after finding the list empty.
        /// </summary>
        private ManualResetEvent cmdReady = new ManualResetEvent(false);
        private Task cmdQueue;
        private IClient client;
        

        /// <summary> Whenever the client detects that incoming data done processing
        /// this function will trigger and send the server-client relayed data through
        /// a byte readonly span.
        /// </summary>
        /// <param name="data">
        /// Read-only byte array.
        /// </param>
        protected abstract void ParseData(ReadOnlySpan<byte> data);

        /// <summary>Represents a command to be sent</summary>
        private class Command
        {
            /// <summary>ident</summary>
            public CmdIdent ident;

            /// <summary>data</summary>
            public byte[] data;

            /// <summary>completionSource</summary>
            public TaskCompletionSource<CmdResponse> completionSource;
        }

        /// <summary>The constructor</summary>
        /// <param name="client">The client used to send and receive data.</param>
        protected MessageManagerBase(IClient client)
        {
            this.client = client;
            // The queue task starts before OnData is subscribed; an acknowledgement arriving
            // before that is simply missed. running is set before the task starts, so a Dispose
            // that comes first is not undone by the task.
            running = true;
            this.cmdQueue = Task.Run(() => ProcessQueue());
            client.OnData += ParseData;
        }

        public void Dispose()
        {
            // A second call throws, because the first call clears cmdQueue.
            if(cmdQueue == null)
                throw new ObjectDisposedException("MessageManagerBase");

            client.OnData -= ParseData;

            // Every pending task is failed under the lock so no caller waits forever; Set then
            // wakes the loop so it can see running is false and exit.
            lock(mutex)
            {
                running = false;
                if(lastSent != null)
                {
                    lastSent.completionSource.SetException(new ObjectDisposedException("Message Manager disposed while waiting for response"));
                    lastSent = null;
                }

                foreach(var cmd in toSend)
                    cmd.completionSource.SetException(new ObjectDisposedException("Message Manager disposed while waiting for response"));

                toSend.Clear();
                cmdReady.Set();
            }

            // The worker must exit before the event it waits on is disposed.
            cmdQueue.Wait();
            cmdReady.Dispose();
            cmdQueue.Dispose();
            cmdQueue = null;
        }

        /// <summary>The function where commands are registered and sent</summary>
        /// <param name="data">The bytes to send.</param>
        /// <param name="cancellation">Cancels the command with a timeout.</param>
        /// <param name="ident">Identifies the expected acknowledgement.</param>
        protected Task<CmdResponse> Send(byte[] data, CancellationToken cancellation, CmdIdent ident)
        {
            var cmd = new Command
            {
                ident = ident,
                data = data,
                completionSource = new TaskCompletionSource<CmdResponse>(),
            };

            // Cancellation is treated as a timeout. TrySetException does nothing if the command
            // has already been acknowledged. Clearing lastSent frees the queue for the next
            // command.
            cancellation.Register(() =>
            {
                lock(mutex)
                {
                    if(toSend.Contains(cmd))
                        toSend.Remove(cmd);

                    if(lastSent == cmd)
                        lastSent = null;

                    cmd.completionSource.TrySetException(new TimeoutException());
                }
            });

            lock(mutex)
            {
                // A token cancelled already has failed the command in Register: it is not sent.
                if(!cmd.completionSource.Task.IsCompleted)
                    toSend.Add(cmd);
                cmdReady.Set();
            }

            return cmd.completionSource.Task;
        }

        /// <summary>
        /// Use this function to retry commands to a device a number of times
        /// </summary>
        /// <param name="command"></param>
        /// <param name="timeout"></param>
        /// <param name="attempts"></param>
        /// <returns></returns>

        protected async Task<CmdResponse> Send(Func<CancellationToken, Task<CmdResponse>> command, TimeSpan timeout, int attempts)
        {
            // Zero or fewer attempts means retry without limit. Each attempt gets a fresh token
            // with the full timeout. Every failure, including timeouts, is swallowed until the
            // attempts run out.
            for(int attempt = 0;attempts <= 0 || attempt < attempts;++attempt)
            {
                using(var tokenSource = new CancellationTokenSource(timeout))
                {
                    try
                    {
                        return await command(tokenSource.Token);
                    }
                    catch(Exception) { }
                }
            }

            throw new Exception("Failed to send after multiple attempts");
        }

        /// <summary>Raises OnMessage</summary>
        /// <param name="message">The received message.</param>
        protected void MessageReceived(OutMessage message)
        {
            OnMessage?.Invoke(message);
        }

        /// <summary>
        /// The Acknowledge function tells the program that the command has been accepted and that we can
        /// move on to sending the next message and that we have completed this command. It has notified the
        /// program that it can now send the next command out.
        /// </summary>
        /// <param name="response">The response to the command.</param>
        protected void AcknowledgeReceived(CmdResponse response, CmdIdent ident)
        {
            // Only an acknowledgement matching the identifier of the command in flight completes
            // it; stale or unrelated ones are ignored.
            lock(mutex)
            {
                if(lastSent == null)
                    return;

                if(!ident.Equals(lastSent.ident))
                    return;

                var cmd = lastSent;
                lastSent = null;
                cmd.completionSource.SetResult(response);
            }
        }

        /// <summary>Procces the queue of commands to be sent.</summary>
        void ProcessQueue()
        {
            // Runs strictly one at a time: the next command is not sent until the current one
            // completes, fails, or is cancelled.
            while(cmdReady.WaitOne())
            {
                Command cmd;
                lock(mutex)
                {
                    if(!running)
                        break;

                    if(toSend.Count <= 0)
                    {
                        cmdReady.Reset();
                        continue;
                    }

                    cmd = toSend[0];
                    toSend.RemoveAt(0);

                    lastSent = cmd;
                }

                try
                {
                    client.Send(cmd.data);
                }
                catch(Exception error)
                {
                    // A failed send fails its command; the queue goes on with the next one.
                    lock(mutex)
                    {
                        if(lastSent == cmd)
                            lastSent = null;
                        cmd.completionSource.TrySetException(error);
                    }
                }

                try
                {
                    // Blocks until the command is acknowledged, times out, or is disposed; the
                    // resulting exception is already seen by the caller, so it is ignored here.
                    cmd.completionSource.Task.Wait();
                }
                catch(Exception) { }
            }
        }
    }
}
