using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;

using DataLogger.Configuration;
using IO;
using WelteRex;

namespace DataLogger {
    /// <summary>
    /// Owns, per configured stream, a socket client, a file manager and a WelteRex stream, and
    /// disposes all of them together.
    /// </summary>
    public class StreamManager : IDisposable {
        // track whether Dispose has been called
        private bool disposed;
        private readonly ILogger logger;
        // keep all connected clients
        private List<SocketClient> clients;
        // keep all available managers
        private List<FileManager> managers;
        // keep all created WelteRex streams
        private List<WelteRexStream> welteRexStreams;


        public StreamManager(GlobalConfiguration global, IEnumerable<StreamConfiguration> streams, ILoggerFactory loggerFactory) {
            logger = loggerFactory.CreateLogger("StreamManager");
            // intiliza lists
            clients = new List<SocketClient>();
            managers = new List<FileManager>();
            welteRexStreams = new List<WelteRexStream>();

            // loop through given streams
            foreach(StreamConfiguration streamConfig in streams) {
                // logging message
                logger?.LogInformation("Start preparing stream - " + streamConfig.Name);

                // create main folder
                logger?.LogInformation("Create the main folder " + global.Directory + streamConfig.Name);
                // Any failure while building one stream is caught here, so that stream is skipped
                // and the remaining streams are still prepared.
                try {
                    // CreateDirectory also succeeds when the folder already exists, so restarting
                    // with the same configuration keeps the existing folder.
                    System.IO.Directory.CreateDirectory(Path.Combine(global.Directory, streamConfig.Name));

                    // create socket client
                    SocketClient newClient = new SocketClient(streamConfig.IP, streamConfig.Port);
                    // create file manager
                    FileManager newManager = new FileManager(global, streamConfig, loggerFactory.CreateLogger(streamConfig.Name));
                    // create WelteRex stream
                    WelteRexStream newWelterexStream = new WelteRexStream(
                        newClient,
                        newManager,
                        streamConfig,
                        Path.Combine(global.Directory, streamConfig.Name, "CONFIG.gps"),
                        loggerFactory.CreateLogger(streamConfig.Name)
                    );

                    // transform all new components to properties: client, manager and welterex steam
                    clients.Add(newClient);
                    // The three parts are added only after all of them are built, so index i in
                    // every list belongs to the same stream.
                    managers.Add(newManager);
                    welteRexStreams.Add(newWelterexStream);
                } catch (Exception ex) {
                    logger?.LogWarning("Exception during create folder: " + global.Directory + streamConfig.Name + "\n" + ex.Message);
                }

                // print out log message
                logger?.LogInformation("Finish preparing stream");
            }
            return;
        }

        /// <summary>
        /// Connect socket clients
        /// </summary>
        public void Connect() {
            // With nothing to connect, the manager disposes itself; the lists are then null, so
            // the instance must not be used again.
            if (clients.Count == 0) {
                logger?.LogInformation("No clients exist ...");
                Dispose();
                return;
            }
            foreach (var client in clients) {
                logger?.LogInformation("Connecting to stream...");
                client.connect();
            }
        }

        #region IDisposable Support

        /// <summary>
        /// "Normal" IDisposable implementation. Only runs once.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing) {

            // A repeated Dispose call returns here without touching the lists, which are already
            // null.
            if (disposed) {
                return;
            }

            if (disposing) {
                logger?.LogInformation("Start disposing");
                // dispose WelteRexStream
                foreach (var welterexStream in welteRexStreams) {
                    // Each stream was given its client and file manager, so streams are disposed
                    // first, before the parts they use.
                    welterexStream.Dispose();
                }
                // close current file
                foreach (var manager in managers) {
                    manager.Dispose();
                }
                // disconnect clients
                foreach (var client in clients) {
                    client.Dispose();
                }

                // clean list
                welteRexStreams = null;
                managers = null;
                clients = null;

                logger?.LogInformation("Disposing finished...");
                disposed = true;
            }
        }

        #endregion IDisposable Support
    }
}
