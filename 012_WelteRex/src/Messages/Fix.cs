/*
 * Decodes a fix message whose meaning depends on its type: three doubles are always read, then
 * assigned to latitude, longitude and height according to that type.
 */
using System;

namespace WelteRex.Messages
{
    public class Fix
    {
        public readonly Type type;
        public readonly double? latitude;
        public readonly double? longitude;
        public readonly double? height;

        public Fix(NBFMessage message)
        {
            message.restartRead();
            if (message.messageID != MessageID.Fix)
            {
                throw new ArgumentException("Incorrect MessageID of NBF Message", "message");
            }
            type = message.getEnum<Type>();
            var x = message.getDouble();
            var y = message.getDouble();
            var z = message.getDouble();

            // Height keeps only x; Position maps x, y and z to latitude, longitude and height;
            // None, Auto and any other code leave all three null.
            switch (type)
            {
                case Type.Height:
                    height = x;
                    break;
                case Type.Position:
                    latitude = x;
                    longitude = y;
                    height = z;
                    break;
            }
        }

        public enum Type
        {
            None = 0,
            Auto = 1,
            Height = 2,
            Position = 3
        }
    }
}
