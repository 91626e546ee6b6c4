/*
 * Tests the serial-port service against a MoxaConsole on a local port. The service that
 * Moxa.Program.Start runs is pointed at the console's CtrlPort and is asked over the broker, and
 * the test then checks what the console saved. The second test logs in directly with a wrong
 * password.
 */
using System;
using System.Collections.Generic;
using IO;
using IO.Exceptions;
using MessageQueue;
using MessageQueue.Messages;
using Microsoft.Extensions.Configuration;
using Models;
using Moxa;
using Xunit;

namespace Tests
{
    public class MoxaServiceTests
    {
        /// <summary>
        /// Sends one message to the service's queue and blocks on the reply for up to 60 s.
        /// </summary>
        private static T Ask<T>(IRabbitMessageQueue client, MessageDirection direction, MessageType type, object data = null) =>
            client.SendAsync<T, Message>(new Message(direction, type, data), "MoxaQueue", "MoxaExchange", TimeSpan.FromSeconds(60)).Result;

        [Fact]
        public void PortsAreReadWrittenAndResetThroughTheConsole()
        {
            using var console = new MoxaConsole.MoxaConsole(3140, 2, AccessCredentials.Moxa.UserName, AccessCredentials.Moxa.Password);
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Configuration:HostAddress"] = "127.0.0.1", ["Configuration:CtrlPort"] = "3140", ["Configuration:MessageBrokerHost"] = "localhost",
            }).Build();
            using var service = Moxa.Program.Start(config);
            using var client = new MessageQueue.MessageQueue("MoxaTest", SharedLibrariesTests.Broker());

            Assert.True(Ask<bool>(client, MessageDirection.Request, MessageType.GetMOXAInstalled));
            // A set is sent as a Response-direction GetSerialPort carrying the port, and ICOM2 is
            // read back as the second of the console's two ports.
            var set = new SerialPort { Port = Port.ICOM2, Baudrate = 115200, Databits = 7, Stopbits = 2, Parity = Parity.ODD, Protocol = Protocol.RS485 };
            Assert.True(Ask<CommandResponse>(client, MessageDirection.Response, MessageType.GetSerialPort, set).Success);

            var ports = Ask<List<SerialPort>>(client, MessageDirection.Request, MessageType.GetSerialPort);
            Assert.Equal(2, ports.Count);
            Assert.Equal(set, ports[1]);
            // The console keeps RS485 as the text "RS-485".
            Assert.Equal("RS-485", console.Saved[1].Interface);

            // LinuxFReset puts the saved port back to 9600 baud, no parity and RS-232.
            var reset = Ask<CommandResponse>(client, MessageDirection.Command, MessageType.LinuxFReset);
            Assert.True(reset.Success, reset.Message);
            Assert.Equal(("9600", "None", "RS-232"), (console.Saved[1].Baud, console.Saved[1].Parity, console.Saved[1].Interface));
        }

        [Fact]
        public void WrongPasswordFailsTheLogin()
        {
            using var console = new MoxaConsole.MoxaConsole(3141, 1, AccessCredentials.Moxa.UserName, AccessCredentials.Moxa.Password);
            using var client = new SocketClient("127.0.0.1", 3141);
            using var manager = new MoxaMessageManager(client, AccessCredentials.Moxa.UserName, "wrong");
            client.connect();

            // Logging in with "wrong" is expected to make StartConfiguration throw
            // SendMessageException.
            Assert.Throws<SendMessageException>(() => manager.StartConfiguration());
        }
    }
}
