/*
 * Decodes a version message into a list of component records and lets callers look one up by type.
 * The constructor checks the message ID, reads a component count, then reads each component's
 * fields in a fixed order with fixed string widths, so the read sequence must match the message
 * layout exactly. Get scans the resulting list linearly and returns the first component of the
 * requested type, or null.
 */
using System;
using System.Collections.Generic;

namespace WelteRex.Messages
{
    public class Version
    {
        public enum Type
        {
            UNKNOWN = 0,
            GPSCARD = 1,
            CONTROLLER = 2,
            ENCLOSURE = 3,
            IMUCARD = 7,
            USERINFO = 8,
            OEM6FPGA = 12,
            GPSCARD2 = 13,
            BLUETOOTH = 14,
            WIFI = 15,
            CELLULAR = 16,
            RADIO = 18,
            WWWCONTENT = 19,
            REGULATORY = 20,
            OEM7FPGA = 21,
            APPLICATION = 22,
            PACKAGE = 23,
            DEFAULTCONFIG = 25,
            WHEELSENSOR = 26,
            EMBEDDEDAUTH = 27,
            DBHEIGHTMODEL = 0x3a7a0000,
            DBWWWISO = 0x3a7a0008,
            DBLUASCRIPTS = 0x3a7a000A
        }
        public struct Component
        {
            public Type type;
            public string model;
            public string serialNumber;
            public string hardwareVersion;
            public string firmwareVersion;
            public string bootVersion;
            public string firmwareCompileDate;
            public string firmwareCompileTime;
        }
        public readonly List<Component> components;
        public Version(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.Version)
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            // This count sizes both the list capacity and the loop; zero gives an empty list, and
            // a negative count makes the List constructor throw.
            int length = message.getLong();
            components = new List<Component>(length);
            for (int x=0;x<length;x++)
            {
                // Every field is assigned below before Add, as C# requires for a struct local used
                // without new.
                Component tmpComponent;
                tmpComponent.type = message.getEnum<Type>();
                // Each string is read at a fixed width, 16 here and 12 for the date and time, so
                // changing one width shifts every later field and every later component.
                tmpComponent.model = message.getString(16, true);
                tmpComponent.serialNumber = message.getString(16, true);
                tmpComponent.hardwareVersion = message.getString(16, true);
                tmpComponent.firmwareVersion = message.getString(16, true);
                tmpComponent.bootVersion = message.getString(16, true);
                tmpComponent.firmwareCompileDate = message.getString(12, true);
                tmpComponent.firmwareCompileTime = message.getString(12, true);
                components.Add(tmpComponent);
            }
        }

        /// <summary>
        /// Only the first matching component is returned; later components of the same type are
        /// never reached.
        /// </summary>
        public Component? Get(Type type)
        {
            foreach (Component c in components)
                if (c.type == type)
                    return c;
            return null;
        }
    }
}
