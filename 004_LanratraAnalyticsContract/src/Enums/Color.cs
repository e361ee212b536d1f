/*
 * Plate and text colors reported with license plate reads.
 */
namespace Lanratra.Analytics.Contract.Enums
{
    public enum Color
    {
        BLACK,
        WHITE,
        GREY,
        RED,
        GREEN,
        BLUE,
        YELLOW,
        CYAN,
        MAGENTA
    }
}
