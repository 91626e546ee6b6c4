/*
 * Decodes an SBAS control NBF message into four fields read in order: the enabled flag, the
 * system, the PRN and the test mode. The flag is true only when its value is exactly 1.
 */
using System;

namespace WelteRex.Messages {
    public class SBASControl {
        public bool enabled;
        public System system;
        public uint prn;
        public TestMode testMode;

        public SBASControl(NBFMessage message) {
            message.restartRead();
            if(message.messageID != MessageID.SBASControl) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }
            this.enabled = message.getEnum() == 1;
            this.system = message.getEnum<System>();
            this.prn = message.getULong();
            this.testMode = message.getEnum<TestMode>();
        }

        /// <summary>
        /// Values follow declaration order from 0, so None is 0 and QZSS 7.
        /// </summary>
        public enum System {
            None,
            Auto,
            Any,
            WAAS,
            EGNOS,
            MSAS,
            GAGAN,
            QZSS
        }

        public enum TestMode {
            None,
            ZeroToTwo,
            IgnoreZero
        }
    }
}
