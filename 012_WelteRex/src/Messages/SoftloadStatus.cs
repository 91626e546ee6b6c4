/*
 * Decodes a softload-status NBF message into one Status value and classifies it. Values 1 to 11
 * name progress states, and IsError treats 16 and above as failures.
 */
using System;

namespace WelteRex.Messages {
    public class SoftloadStatus {
        public readonly Status status;

        public SoftloadStatus(NBFMessage message) {
            message.restartRead();
            if(message.messageID != MessageID.SoftloadStatus) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }

            this.status = message.getEnum<Status>();
        }

        /// <summary>
        /// The test is numeric, so any value of 16 or more counts as an error, including one with
        /// no name in Status. Values 0 and 12 to 15 do not count as errors.
        /// </summary>
        public Boolean IsError => (int)this.status >= 16;

        public enum Status {
            NOT_STARTED = 1,
            READY_FOR_SETUP,
            READY_FOR_DATA,
            DATA_VERIFIED,
            WRITING_FLASH,
            WROTE_FLASH,
            WROTE_AUTHCODE,
            COMPLETE,
            VERIFYING_DATA,
            COPIED_SIGNATURE_AUTH,
            WROTE_TRANSACTION_TABLE,
            ERROR = 16,
            RESET_ERROR,
            BAD_SRECORD,
            BAD_PLATFORM,
            BAD_MODULE,
            BAD_AUTHCODE,
            NOT_READY_FOR_SETUP,
            NO_MODULE,
            NO_PLATFORM,
            NOT_READY_FOR_DATA,
            MODULE_MISMATCH,
            OUT_OF_MEMORY,
            DATA_OVERLAP,
            BAD_IMAGE_CRC,
            IMAGE_OVERSIZE,
            AUTHCODE_WRITE_ERROR,
            BAD_FLASH_ERASE,
            BAD_FLASH_WRITE,
            TIMEOUT,
            INCOMPATIBLE_FLASH,
            // The names the firmware manager waits on.
            IDLE = NOT_STARTED,
            /// <summary>
            /// These aliases share the values 1, 2 and 8 with other names, so converting such a
            /// value to text may give either name.
            /// </summary>
            LOADREADY = READY_FOR_SETUP,
            RECORDLOADED = COMPLETE
        }
    }
}
