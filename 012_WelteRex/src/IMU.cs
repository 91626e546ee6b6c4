/*
 * Lists IMU models by explicit integer code. The codes skip many integers, so casting an unlisted
 * code gives an unnamed value, and UNKNOWN is zero, the default for an unset field.
 */
namespace WelteRex
{
    public enum IMU
    {
        UNKNOWN = 0,
        HG1700_AG11 = 1,
        HG1700_AG17 = 4,
        HG1900_CA29 = 5,
        LN200 = 8,
        HG1700_AG58 = 11,
        HG1700_AG62 = 12,
        IMAR_FSAS = 13,
        KVH_COTS = 16,
        HG1930_AA99 = 20,
        ISA100C = 26,
        HG1900_CA50 = 27,
        HG1930_CA50 = 28,
        ADIS16488 = 31,
        STIM300 = 32,
        KVH_1750 = 33,
        EPSON_G320 = 41,
        LodeStar = 47,
        LITEF_MICROIMU = 52,
        STIM300D = 56,
        HG4930_AN01 = 58,
        EPSON_G370 = 61,
        EPSON_G320_200HZ = 62
    }
}
