/*
 * Time status codes from 20 to 200 with gaps; no member is zero, so an unset value names no
 * status.
 */
namespace WelteRex
{
    public enum TimeStatus
    {
        Unknown = 20,
        Approximate = 60,
        CoarseAdjusting = 80,
        Coarse = 100,
        CoarseSteering = 120,
        FreeWheeling = 130,
        FineAdjusting = 140,
        Fine = 160,
        FineBackupSteering = 170,
        FineSteering = 180,
        SatTime = 200
    };
}
