/*
 * Decodes a serial-port configuration NBF message into seven read-only values taken in declaration
 * order: port, baud rate, parity, data bits, stop bits, handshake and a break-detection flag.
 */
using System;

namespace WelteRex.Messages {
    public class SerialConfig {
        public readonly PhysicalPort port;
        public readonly uint baudRate;
        public readonly Parity parity;
        public readonly uint dataBits;
        public readonly uint stopBits;
        public readonly Handshake handshake;
        public readonly bool breakDetection;

        public SerialConfig(NBFMessage message) {
            message.restartRead();
            if(message.messageID != MessageID.SerialConfig) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }

            this.port = message.getEnum<PhysicalPort>();
            this.baudRate = message.getULong();
            this.parity = message.getEnum<Parity>();
            this.dataBits = message.getULong();
            this.stopBits = message.getULong();
            this.handshake = message.getEnum<Handshake>();
            // Break detection is true only when the value is exactly 1; 0 or any other value gives
            // false.
            this.breakDetection = message.getEnum() == 1;
        }

        public enum Parity {
            None,
            Even,
            Odd
        }

        public enum Handshake {
            None,
            XON,
            CTS
        }
    }
}
