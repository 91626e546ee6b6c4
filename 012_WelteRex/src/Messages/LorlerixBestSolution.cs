/*
 * Decodes one best-solution NBF message into read-only fields. It reads solution type and status,
 * position, accuracy, velocity, dilution, heading and UTC offset in declaration order, then steps
 * over a metadata word. Next come a counted list of constellations, each built from two 32-bit
 * satellite masks, and a counted list of four-character station entries turned into integers.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages {
    public class LorlerixBestSolution {
        public readonly SolutionType solution;
        public readonly SolutionStatus status;
        public readonly Double latitude;
        public readonly Double longitude;
        public readonly Double height;
        public readonly Single undulation;
        public readonly Single latitudeStdDev;
        public readonly Single longitudeStdDev;
        public readonly Single heightStdDev;
        public readonly Single eastingNorthingCovariance;
        public readonly Single semiMajorAxis;
        public readonly Single semiMinorAxis;
        public readonly Single orientationDegrees;
        public readonly Single horizontalSpeedKnots;
        public readonly Single courseOverGroundDegrees;
        public readonly Single verticalSpeedKnots;
        public readonly Single mde;
        public readonly Single horizontalMDE;
        public readonly Single correctionLatency;
        public readonly Single solutionAge;
        public readonly Single pdop;
        public readonly Single hdop;
        public readonly Single vdop;
        public readonly Single elevationMaskDegrees;
        public readonly Single heading;
        public readonly Single headingStdDev;
        public readonly Single headingOffset;
        public readonly Int32 utcOffset;
        public readonly List<Constellation> constellationsUsed;
        public readonly List<int> stations;

        public LorlerixBestSolution(NBFMessage message) {
            // The read state is restarted first. A message with any other ID is then rejected with
            // ArgumentException before any field is decoded.
            message.restartRead();
            if(message.messageID != MessageID.LorlerixBestSolution) {
                throw new ArgumentException("Incorrect MessageID of NBF Message", nameof(message));
            }

            // Each read advances through the body, so these assignments must keep this exact order
            // and count; moving or dropping one shifts every later value.
            this.solution = message.getEnum<SolutionType>();
            this.status = message.getEnum<SolutionStatus>();
            this.latitude = message.getDouble();
            this.longitude = message.getDouble();
            this.height = message.getDouble();
            this.undulation = message.getFloat();
            this.latitudeStdDev = message.getFloat();
            this.longitudeStdDev = message.getFloat();
            this.heightStdDev = message.getFloat();
            this.eastingNorthingCovariance = message.getFloat();
            this.semiMajorAxis = message.getFloat();
            this.semiMinorAxis = message.getFloat();
            this.orientationDegrees = message.getFloat();
            this.horizontalSpeedKnots = message.getFloat();
            this.courseOverGroundDegrees = message.getFloat();
            this.verticalSpeedKnots = message.getFloat();
            this.mde = message.getFloat();
            this.horizontalMDE = message.getFloat();
            this.correctionLatency = message.getFloat();
            this.solutionAge = message.getFloat();
            this.pdop = message.getFloat();
            this.hdop = message.getFloat();
            this.vdop = message.getFloat();
            this.elevationMaskDegrees = message.getFloat();
            this.heading = message.getFloat();
            this.headingStdDev = message.getFloat();
            this.headingOffset = message.getFloat();
            this.utcOffset = (int)message.getLong();
            // The metadata word is read only to step past it; without this read the constellation
            // count would be taken from the metadata.
            message.getULong(); //metadata

            uint constellationCount = message.getULong();
            this.constellationsUsed = new List<Constellation>();
            for(int constellationIndex = 0; constellationIndex < constellationCount; ++constellationIndex) {
                var constellation = new Constellation();
                constellation.type = message.getEnum<ConstellationType>();
                constellation.satellites = new List<int>();

                // The first word read lands in masks[1] because the array initializer runs before
                // masks[0] is assigned from the second read. So the second word covers satellites
                // 1 to 32 and the first covers 33 to 64: reading 0x1 then 0x5 gives satellites 1,
                // 3 and 33.
                uint[] masks = new uint[2] {0, message.getULong()};
                masks[0] = message.getULong();
                // svid is not reset between the two masks, so bit n of masks[0] is satellite n + 1
                // and bit n of masks[1] is satellite n + 33.
                int svid = 1;
                foreach(var mask in masks) {
                    uint maskBit = 1;
                    for(int sv = 0; sv < 32; ++sv) {
                        if((mask & maskBit) == maskBit)
                        {
                            constellation.satellites.Add(svid);
                        }
                        maskBit <<= 1;
                        svid++;
                    }
                }
                this.constellationsUsed.Add(constellation);
            }


            var stationCount = message.getULong();
            this.stations = new List<int>();
            for(int stationIndex = 0; stationIndex < stationCount; ++stationIndex) {
                // Empty entries are skipped. Numeric ones are stored as parsed.
                var station = message.getString(4, true);
                if(station.Length != 0) {
                    if(Int32.TryParse(station, out int stationId)) {
                        this.stations.Add(stationId);
                    }
                    else {
                        // For a non-numeric entry, Ultra and Apex store a number chosen from the
                        // constellation count. Any other solution type drops the entry, so
                        // stations can be shorter than stationCount.
                        switch(this.solution) {
                            case SolutionType.Ultra:
                                // Gives 68 with exactly one constellation and 268 with any other
                                // count, zero included.
                                this.stations.Add(this.constellationsUsed.Count == 1 ? 68 : 268);
                                break;
                            case SolutionType.Apex: 
                                // Gives 81 with one constellation and otherwise count × 100 + 81;
                                // three constellations give 381 and zero give 81.
                                this.stations.Add(this.constellationsUsed.Count == 1 ? 81 : this.constellationsUsed.Count * 100 + 81);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GALILEO is pinned to 5, so BEIDOU is 6, QZSS is 7, and 3 and 4 have no name.
        /// </summary>
        public enum ConstellationType {
            GPS,
            GLONASS,
            SBAS,
            GALILEO = 5,
            BEIDOU,
            QZSS,
        }

        public enum SolutionStatus {
            Good,
            Settling,
            Bad
        }

        /// <summary>
        /// SBAS is pinned to 4, leaving 3 unnamed; later names count on from it, so Ultra is 7,
        /// Apex 8 and INS_APEX 17.
        /// </summary>
        public enum SolutionType {
            Unknown,
            Uncorrected,
            Differential,
            SBAS = 4,
            Standard,
            RTK,
            Ultra,
            Apex,
            INS,
            INS_UNKNOWN,
            INS_UNCORRECTED,
            INS_DIFFERENTIAL,
            INS_SBAS,
            INS_STANDARD,
            INS_RTK,
            INS_ULTRA,
            INS_APEX
        }

        /// <summary>
        /// A struct holding a List reference, so copies of one entry share the same satellites
        /// list.
        /// </summary>
        public struct Constellation {
            public ConstellationType type;
            public List<int> satellites;
        }
    }
}
