/*
 * Converts GPS week counts and offsets to DateTime values, maps notch widths between the
 * NOTCHWIDTH enum and megahertz in both directions, and averages a queue of floats. Both
 * GetDateTime overloads count from the GPS epoch of 6 January 1980 at midnight, and the results
 * have an unspecified DateTime kind.
 */
namespace WelteRexOemService.Utils
{
    using System;
    using System.Collections.Generic;
    using WelteRex;
    using Models;

    public static partial class Helpers
    {
        public static DateTime GetDateTime(this int utcOffset, NBFMessage nbf)
        {
            // Get GPS Time
            var baseTime = new DateTime(1980, 1, 6, 0, 0, 0);
            // Worked example: week 2, 1000 ms and utcOffset 18 give 14 days + 1 s − 18 s, so the
            // result is 1980-01-19 23:59:43. The offset is subtracted, so a positive offset moves
            // the result earlier.
            var timeSinceBase = TimeSpan.FromDays(nbf.week * 7)
                                + TimeSpan.FromMilliseconds(nbf.milliseconds)
                                - TimeSpan.FromSeconds(utcOffset);

            return baseTime + timeSinceBase;
        }

        //Convert from LPU notchwidth range(150,500,1000,2500) to notch filter range in Mhz
        public static float FilterMhz(NOTCHWIDTH notchwidth)
        {
            float f;

            // Any enum value other than the four listed maps to 0.
            switch (notchwidth)
            {
                case NOTCHWIDTH.MHZ_0_15:
                    f = 0.15F;
                    break;
                case NOTCHWIDTH.MHZ_0_5:
                    f = 0.5F;
                    break;
                case NOTCHWIDTH.MHZ_1:
                    f = 1.0F;
                    break;
                case NOTCHWIDTH.MHZ_2_5:
                    f = 2.5F;
                    break;
                default:
                    f = 0.0F;
                    break;
            }

            return f;
        }

        //Convert notch filter range in Mhz to LPU notchwidth range(150,500,1000,2500)
        public static NOTCHWIDTH FilterMhz(float notchwidth)
        {
            NOTCHWIDTH n;

            // Only exact float matches hit a case, so a computed 0.1500001F falls to the default.
            switch (notchwidth)
            {
                case 0.15F:
                    n = NOTCHWIDTH.MHZ_0_15;
                    break;
                case 0.5F:
                    n = NOTCHWIDTH.MHZ_0_5;
                    break;
                case 1.0F:
                    n = NOTCHWIDTH.MHZ_1;
                    break;
                case 2.5F:
                    n = NOTCHWIDTH.MHZ_2_5;
                    break;
                default:
                    // Unmatched widths return the value -1 cast to NOTCHWIDTH, which callers must
                    // check before use.
                    n = (NOTCHWIDTH) (-1);
                    break;
            }

            return n;
        }

        public static DateTime GetDateTime(int weeks, int seconds)
        {
            // Get GPS Time
            var baseTime = new DateTime(1980, 1, 6, 0, 0, 0);
            // Unlike the NBFMessage overload, this one takes whole seconds and applies no UTC
            // offset.
            var timeSinceBase = TimeSpan.FromDays(weeks * 7) +
                                TimeSpan.FromSeconds(seconds);

            return baseTime + timeSinceBase;
        }

        public static float AvgData(Queue<float> collection)
        {
            var avg = 0f;

            foreach (var item in collection)
            {
                avg += item;
            }

            // For an empty queue this is 0f / 0, which gives NaN rather than throwing.
            return avg / collection.Count;
        }
    }
}
