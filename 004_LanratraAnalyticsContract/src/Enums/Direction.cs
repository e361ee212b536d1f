/*
 * Whether a plate-read vehicle approaches or leaves; UNKNOWN is LprData's default.
 */
namespace Lanratra.Analytics.Contract.Enums
{
    public enum Direction
    {
        APPROACHING,
        LEAVING,
        UNKNOWN
    }
}
