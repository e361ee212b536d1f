/*
 * Kinds of frame a transport frame can hold, each with an explicit numeric code.
 */
namespace Lanratra.Analytics.Contract.Enums
{
    public enum FrameType
    {
        JPEG = 0,
        MXPEG = 1,
        GRANDEYE_JPEG = 2,
        MPEG4_I_FRAME = 33,
        MPEG4_B_FRAME = 34,
        MPEG4_P_FRAME = 35,
        MOBOTIX_JPEG = 257,
        GOP = 1648 // smavia gop
    }
}
