/*
 * Answers queue requests about the console's serial ports through a MoxaMessageManager. OnMessage
 * parses each request and dispatches on its type to an installed check, a port list read, a port
 * write or a reset, and turns any exception into a failed CommandResponse. Each operation works
 * inside its own StartConfiguration session in a using block. FactoryReset chains the others: it
 * reads the port list, then writes the defaults to each port in a new session per port, and merges
 * the replies.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using IO;
using IO.Exceptions;
using MessageQueue;
using MessageQueue.Messages;
using Models;
using Moxa.Messages;

namespace Moxa
{
    /// <summary>
    /// Answers MoxaQueue: the Moxa serial ports are read and written through the console.
    /// </summary>
    public class MoxaService
    {
        private const int MaxPorts = 7;
        private readonly MoxaMessageManager _manager;

        public MoxaService(MoxaMessageManager manager)
        {
            _manager = manager;
        }

        public object OnMessage(byte[] message, bool expectsReply)
        {
            try
            {
                var request = new Message(message);
                switch (request.Type)
                {
                    case MessageType.GetMOXAInstalled:
                        return IsInstalled();
                    // A GetSerialPort that arrives as a Response carries a SerialPort to apply.
                    // This guarded case must stay above the plain GetSerialPort case, which reads
                    // the ports for every other direction.
                    case MessageType.GetSerialPort when request.Direction == MessageDirection.Response:
                        return SetPort(JsonSerializer.Deserialize<SerialPort>(((JsonElement)request.Data).GetRawText()));
                    case MessageType.GetSerialPort:
                        return GetPorts();
                    case MessageType.LinuxFReset:
                        return FactoryReset();
                }
                return CommandResponse.Failed($"{request.Type} is not handled by the Moxa service");
            }
            catch (Exception e)
            {
                return CommandResponse.Failed(e.Message);
            }
        }

        private bool IsInstalled()
        {
            try
            {
                // Opening a configuration session serves as the probe: if it opens, the ports
                // count as installed. A SendMessageException gives false, while any other
                // exception reaches OnMessage's catch.
                using (_manager.StartConfiguration())
                    return true;
            }
            catch (SendMessageException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads ports 1, 2, ... until one cannot be read (a timed-out view parses to no port).
        /// </summary>
        private List<SerialPort> GetPorts()
        {
            var ports = new List<SerialPort>();
            using (var mode = _manager.StartConfiguration())
            {
                // At most MaxPorts (7) ports are read, so the loop also ends for a console that
                // answers for every index.
                for (int port = 1; port <= MaxPorts; port++)
                {
                    var config = mode.Send(new GetPortConfig(port));
                    if (!config.Response.success || config.PortConfig.Port == Port.NONE)
                        break;
                    ports.Add(config.PortConfig);
                }
            }
            return ports;
        }

        private CommandResponse SetPort(SerialPort value)
        {
            // Converts the Port enum into the 1-based index the commands take, counting from
            // ICOM1: ICOM1 gives 1, and each enum step after it adds one.
            var port = value.Port - Port.ICOM1 + 1;
            using (var mode = _manager.StartConfiguration())
            {
                // The array initializer evaluates every Send, so all five commands go out even
                // when an early one fails. Array.Find then reports the response text of the first
                // failure.
                var responses = new IMoxaMessage[]
                {
                    mode.Send(new SetBaudRate(port, value.Baudrate)),
                    mode.Send(new SetDataBits(port, value.Databits)),
                    mode.Send(new SetStopBits(port, value.Stopbits)),
                    mode.Send(new SetParity(port, value.Parity)),
                    mode.Send(new SetProtocol(port, value.Protocol)),
                };
                var failed = Array.Find(responses, r => !r.Response.success);
                // DoSave is true only when none of the five replies failed.
                mode.DoSave = failed == null;
                return failed == null ? CommandResponse.Succeeded() : CommandResponse.Failed(failed.Response.response);
            }
        }

        /// <summary>
        /// Every port back to the console's defaults: 9600 baud, 8 data bits, 1 stop bit, no parity, RS-232.
        /// </summary>
        private CommandResponse FactoryReset()
        {
            var responses = new List<CommandResponse>();
            foreach (var port in GetPorts())
            {
                // SetPort opens a fresh session for each port, after GetPorts has closed its own.
                responses.Add(SetPort(new SerialPort { Port = port.Port, Baudrate = 9600, Databits = 8, Stopbits = 1, Parity = Parity.NONE, Protocol = Protocol.RS232 }));
            }
            return CommandResponse.FromAll(responses.ToArray());
        }
    }
}
