/*
 * Video codecs a transport frame can carry, with explicit, non-contiguous numeric values.
 */
namespace Lanratra.Analytics.Contract.Enums
{
    public enum Codec
    {
        MPEG4 = 5,
        H264 = 6,
        H263 = 7,
        H263_VCS = 8,
        MJPEG = 10,
        MX_PEG = 11,
        H265 = 20
    }
}
