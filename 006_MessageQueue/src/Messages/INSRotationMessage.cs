/*
 * Carries rotations about the X, Y and Z axes as doubles under the INSRotation type, set directly
 * or decoded from JSON.
 */
using Models;
using System;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public struct INSRotationMessage : IMessage
    {
        public MessageType Type => MessageType.INSRotation;
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }

        public INSRotationMessage(byte[] message)
        {
            var rotationMessage = JsonSerializer.Deserialize<INSRotationMessage>(MessageQueue.TextEncoding.GetString(message));

            // Each axis is copied separately from the decoded value; an axis missing from the
            // payload comes back as 0.0.
            RotationX = rotationMessage.RotationX;
            RotationY = rotationMessage.RotationY;
            RotationZ = rotationMessage.RotationZ;
        }

        public INSRotationMessage(double x, double y, double z)
        {
            RotationX = x;
            RotationY = y;
            RotationZ = z;
        }
    }
}
