/*
 * Decodes an INS configuration message: a fixed block of settings, then two counted lists of
 * offsets, translations first and rotations second. The fixed part is read field by field with
 * skips over bytes that are not decoded, and each list entry is read by GetOffset. Because every
 * read moves on from the last one, the skip widths and the read order together define the layout;
 * each count is read only after the list before it has been fully consumed.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class INSConfig
    {
        public readonly IMU type;
        public readonly byte mapping;
        public readonly byte initialAlignmentVelocity;
        public readonly ushort heaveWindow;
        public readonly INSProfile profile;
        public readonly INSAlignment alignment;
        public readonly INSFrame frame;
        public readonly bool fromMaster;
        public readonly bool seedEnabled;
        public readonly bool seedValidation;
        public readonly List<Offset> translations;
        public readonly List<Offset> rotations;

        public INSConfig(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.INSConfig)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            type = message.getEnum<IMU>();
            mapping = message.getUChar();
            initialAlignmentVelocity = message.getUChar();
            heaveWindow = message.getUShort();
            profile = message.getEnum<INSProfile>();
            message.skip(4);
            alignment = message.getEnum<INSAlignment>();
            frame = message.getEnum<INSFrame>();
            // Only a value of exactly 1 counts as true; 0 and any other value give false. The two
            // seed flags below follow the same rule.
            fromMaster = message.getEnum() == 1;
            message.skip(4);
            seedEnabled = message.getUChar() == 1;
            seedValidation = message.getUChar() == 1;
            // 26 bytes lie between the seed flags and the translation count; a different width
            // would make the count come from the wrong bytes.
            message.skip(26);
            // A count of zero gives an empty list and moves straight on to the rotation count.
            uint numTranslations = message.getULong();
            translations = new List<Offset>();
            for (uint i = 0; i < numTranslations; ++i)
            {
                translations.Add(GetOffset(message));
            }
            // Read straight after the last translation, so GetOffset must consume exactly one full
            // record per call for this count to line up.
            uint numRotations = message.getULong();
            rotations = new List<Offset>();
            for (uint i = 0; i < numRotations; ++i)
            {
                rotations.Add(GetOffset(message));
            }
        }

        /// <summary>
        /// Reads one offset record in payload order: type, frame, x, y, z, their three
        /// uncertainties and the source status. The struct is returned by value, so each list holds
        /// its own copy.
        /// </summary>
        private static Offset GetOffset(NBFMessage message)
        {
            Offset offset = new Offset();
            offset.type = message.getEnum<OffsetType>();
            offset.frame = message.getEnum<OffsetFrame>();
            offset.x = message.getFloat();
            offset.y = message.getFloat();
            offset.z = message.getFloat();
            offset.xUncertainty = message.getFloat();
            offset.yUncertainty = message.getFloat();
            offset.zUncertainty = message.getFloat();
            offset.source = message.getEnum<SourceStatus>();

            return offset;
        }

        public enum INSAlignment
        {
            Unaided = 0,
            AidedTransfer = 2,
            Automatic = 3,
            Static = 4,
            Kinematic = 5
        }

        public enum INSFrame
        {
            Rover = 1,
            Master = 2,
            ECEF = 3,
            LocalLevel = 4
        }

        public enum INSProfile
        {
            Default = 0,
            Land = 1,
            Marine = 2,
            FixedWing = 3,
            Foot = 4,
            VTOL = 5,
            Rail = 6,
            Agriculture = 7
        }

        /// <summary>
        /// The field order mirrors the read order in GetOffset, though only the reads, not this
        /// declaration, decide the layout.
        /// </summary>
        public struct Offset
        {
            public OffsetType type;
            public OffsetFrame frame;
            public float x;
            public float y;
            public float z;
            public float xUncertainty;
            public float yUncertainty;
            public float zUncertainty;
            public SourceStatus source;
        }

        public enum OffsetFrame
        {
            IMUBody = 0,
            Vehicle = 1
        }

        public enum OffsetType
        {
            Ant1 = 1,
            Ant2 = 2,
            External = 3,
            User = 4,
            Mark1 = 5,
            Mark2 = 6,
            Gimbal = 7,
            Align = 8,
            Mark3 = 9,
            Mark4 = 10,
            RBV = 11,
            RBM = 12
        }

        public enum SourceStatus
        {
            FromNVM = 1,
            Calibrating = 2,
            Calibrated = 3,
            FromCommand = 4,
            Reset = 5,
            FromDualAntenna = 6,
            Converging = 7,
            InsufficientSpeed = 8,
            HighRotation = 9
        }
    }
}
