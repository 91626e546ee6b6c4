/*
 * Decodes an interference detection status message into a list of detected interferences. A count
 * comes first, and each entry begins with an RF path and a detection type; the detection type
 * chooses how the rest of the entry is read. Spoofing narrow entries are added to Interferences
 * with a centre frequency and a severity taken from a 2-bit field for the entry's path. Every
 * branch consumes the same 28 bytes after the two enums, so the next entry starts in the right
 * place.
 */
using WelteRex.Messages;
using System;
using System.Collections.Generic;
using Models;

namespace WelteRex.Messages
{
    public class ItDetectStatus
    {
        /// <summary>
        /// The constructor replaces this initial list with a new empty one, so the list starts
        /// empty either way.
        /// </summary>
        public List<InterferenceStatus.Interference> Interferences { get; set; } = new List<InterferenceStatus.Interference>();

        public ItDetectStatus(NBFMessage message)
        {
            message.restartRead();

            if (message.messageID != MessageID.ITDetectStatus)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }

            var interferenceCount = message.getULong();
            Interferences = new List<InterferenceStatus.Interference>();
            for (uint i = 0; i < interferenceCount; i++)
            {
                var interference = new InterferenceStatus.Interference
                {
                    RFPath = message.getEnum<InterferenceStatus.RFPath>()
                };

                var detectionType = message.getEnum<InterferenceStatus.InterferenceDetectionType>();

                if (detectionType == InterferenceStatus.InterferenceDetectionType.TrackingJam)
                {
                    interference.Severity = 1;
                    // The 28 bytes equal the rest of a spoofing narrow entry: a 4-byte frequency,
                    // 16 skipped bytes, the 4-byte severity word and 4 more skipped bytes.
                    message.skip(28);
                }
                else if (detectionType == InterferenceStatus.InterferenceDetectionType.SpoofingNarrow)
                {
                    // The centre frequency is the first 4 of the 28 bytes; the 16 bytes skipped
                    // after it are not decoded.
                    interference.CenterFrequency = message.getFloat();
                    message.skip(16);


                    int severityCode = 0;

                    // Each RF path has its own 2-bit field in the severity word. For example, a
                    // word of 0b1100 gives L2 a severity of 3 and L1 a severity of 0. For other
                    // paths the word is skipped, and severity stays 0.
                    switch (interference.RFPath)
                    {
                        case InterferenceStatus.RFPath.L1:
                            // The L1 field is bits 0 and 1. Example: a word of 0b0110 masks to
                            // 0b10, so Severity is 2.
                            severityCode = (int)message.getULong() & 0b00000011;
                            switch (severityCode)
                            {
                                case 0b00000011:
                                    interference.Severity = 3;
                                    break;
                                case 0b00000010:
                                    interference.Severity = 2;
                                    break;
                                case 0b00000001:
                                    interference.Severity = 1;
                                    break;
                                default:
                                    interference.Severity = 0;
                                    break;
                            }
                            break;
                        case InterferenceStatus.RFPath.L2:
                            // L2 is bits 2 and 3, shifted down first. Example: 0b0110 shifted by 2
                            // is 0b01, so Severity is 1.
                            severityCode = (int)(message.getULong() >> 2) & 0b00000011;
                            switch (severityCode)
                            {
                                case 0b00000011:
                                    interference.Severity = 3;
                                    break;
                                case 0b00000010:
                                    interference.Severity = 2;
                                    break;
                                case 0b00000001:
                                    interference.Severity = 1;
                                    break;
                                default:
                                    interference.Severity = 0;
                                    break;
                            }
                            break;
                        case InterferenceStatus.RFPath.L5:
                            // L5 is bits 6 and 7, so bits 4 and 5 are read by no path here.
                            // Example: a word of 0b11000000 gives Severity 3.
                            severityCode = (int)(message.getULong() >> 6) & 0b00000011;
                            switch (severityCode)
                            {
                                case 0b00000011:
                                    interference.Severity = 3;
                                    break;
                                case 0b00000010:
                                    interference.Severity = 2;
                                    break;
                                case 0b00000001:
                                    interference.Severity = 1;
                                    break;
                                default:
                                    interference.Severity = 0;
                                    break;
                            }
                            break;
                        default:
                            // An entry on another path is still added, with Severity 0.
                            message.skip(4);
                            break;
                    }

                    // The 4 bytes after the severity word are skipped, so that the position lines
                    // up with the next entry.
                    message.skip(4);
                    this.Interferences.Add(interference);
                }
                else
                {
                    // Any other detection type is read past and dropped, with the same 28-byte
                    // width as the other branches.
                    message.skip(28);
                }
            }
        }
    }
}
