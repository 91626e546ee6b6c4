/*
 * Holds the Wifi mode flag and the access point name and password; Equals compares all three, with
 * the strings compared by content.
 */
using System;

namespace Models
{
    public class Wifi : IEquatable<Wifi>
    {
        public bool WifiMode { get; set; }

        public string ApName { get; set; }

        public string ApPassword { get; set; }

        public bool Equals(Wifi other)
        {
            return (WifiMode == other.WifiMode)
                && (ApName == other.ApName)
                && (ApPassword == other.ApPassword);
        }
    }
}
