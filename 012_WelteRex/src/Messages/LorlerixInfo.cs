/*
 * Decodes an info NBF message into a serial number, operating mode, the services enabled by a
 * bitmask and a four-character service code, read in that order.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages {
    public class LorlerixInfo {
        public readonly UInt32 serialNumber;
        public readonly OperatingMode operatingMode;
        public readonly List<Service> services;
        public readonly String serviceCode;

        public LorlerixInfo(NBFMessage message) {
            message.restartRead();
            if(message.messageID != MessageID.LorlerixInfo) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }

            this.serialNumber = message.getULong();
            this.operatingMode = message.getEnum<OperatingMode>();

            var bitMask = message.getULong();
            this.services = new List<Service>();
            // A service is listed only when all of its bits are set in the mask. Enum.GetValues
            // yields ascending values, so 0x0111 gives Standard, Ultra and Apex in that order; set
            // bits that match no Service value are ignored.
            foreach(Service service in Enum.GetValues(typeof(Service))) {
                if((bitMask & (uint)service) == (uint)service) {
                    this.services.Add(service);
                }
            }

            this.serviceCode = message.getString(4, true);
        }

        public enum OperatingMode {
            Unassigned = 0,
            NCCControlled = 7,
            NoDisable = 8,
            Bubble = 100,
            ModelDenied = 101
        };

        /// <summary>
        /// Bitmask
        /// </summary>
        public enum Service {
            Standard = 0x0001,
            Standard2 = 0x0002,
            Ultra = 0x0010,
            Ultra2 = 0x0020,
            Apex = 0x0100,
            Apex2 = 0x0200,
            Apex5 = 0x0400,
            ApexAR = 0x0800
        }
    }
}
