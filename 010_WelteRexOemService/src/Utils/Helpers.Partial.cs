namespace WelteRexOemService.Utils
{
    using System;
    using System.Collections.Generic;
    using WelteRex;

    public static partial class Helpers
    {
        public static DateTime GetDateTime(this int utcOffset, NBFMessage nbf)
        {
            // Get GPS Time
            var baseTime = new DateTime(1980, 1, 6, 0, 0, 0);
            // Example: week 2000 with 0 ms and utcOffset 18 gives 14000 days after 1980-01-06,
            // less 18 seconds. The offset is subtracted to turn receiver time into UTC.
            var timeSinceBase = TimeSpan.FromDays(nbf.week * 7)
                                + TimeSpan.FromMilliseconds(nbf.milliseconds)
                                - TimeSpan.FromSeconds(utcOffset);

            return baseTime + timeSinceBase;
        }

        public static float AvgData(Queue<float> collection)
        {
            var avg = 0f;

            foreach (var item in collection)
            {
                avg += item;
            }

            // An empty queue gives 0/0, which is NaN, rather than throwing.
            return avg / collection.Count;
        }
    }
}
