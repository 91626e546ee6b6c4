// Stand-in for the Router, which has no code in this repo. It consumes RouterQueue with the
// project's MessageQueue. As a licence holder it always refuses: it reports no licence held and
// refuses to set one. It acknowledges a factory reset.
using System;
using System.Collections.Generic;
using System.Threading;
using MessageQueue;
using MessageQueue.Messages;
using Microsoft.Extensions.Configuration;
using Models;

namespace Router
{
    public static class Program
    {
        public static object Answer(byte[] body)
        {
            var request = new Message(body);
            switch (request.Type)
            {
                case MessageType.HW_INSTALLSTATE_GET:
                    return request.Direction == MessageDirection.READ ? 0 : CommandResponse.Failed("No licence can be set on this router");
                case MessageType.LinuxFReset:
                    return CommandResponse.Succeeded();
                default:
                    return null;
            }
        }

        public static void Main(string[] args)
        {
            var config = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["Configuration:MessageBrokerHost"] = "localhost" })
                .AddCommandLine(args)
                .Build();
            using var queue = new MessageQueue.MessageQueue("Router", config);
            queue.onMessage += (body, expectsReply) => Answer(body);
            Console.WriteLine("Router stand-in answering RouterQueue");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
