/*
 * Wraps an enum of NMEA talker ids, with GP at 0 and AUTO at 1.
 */
namespace Models
{
    public class NmeaTalker
    {
        public enum NmeaTalkerID
        {
            GP,
            AUTO
        }
    }
}
