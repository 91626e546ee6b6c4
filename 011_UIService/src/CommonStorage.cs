/*
 * Holds the service-wide startup status shown to the UI: a value type with field-wise equality,
 * and a holder that asks the Systems service for the status once on construction and keeps it for
 * later readers and writers.
 */
using System;
using IO;
using MessageQueue;
using MessageQueue.Messages;


namespace UIService
{
    public struct StartupStatus : IEquatable<StartupStatus>
    {
        public bool Complete { get; set; }
        public string Message { get; set; }
        public int Progress { get; set; }

        public bool Equals(StartupStatus other)
        {
            return Complete == other.Complete &&
                Progress == other.Progress &&
                Message == other.Message;
        }
    }

    public class CommonStorage
    {
        public StartupStatus StartupStatus { get; set; }

        public CommonStorage(IRabbitMessageQueue queue)
        {
            StartupStatus = new StartupStatus { Complete = false, Message = "Waiting for Systems Service", Progress = 0 };
            try
            {
                // Blocks for at most five seconds; on a timeout or any other failure, the waiting
                // status set above is kept.
                StartupStatus = queue.SendAsync<StartupStatus, Message>(new Message(MessageDirection.Request, MessageType.GetStartupStatus),
                        QueueAddress.SystemsQ,
                        QueueAddress.SystemsEx,
                        TimeSpan.FromSeconds(5)).Result;
            }
            catch (Exception) { }
        }
    }
}
