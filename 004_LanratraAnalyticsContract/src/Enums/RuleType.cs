/*
 * Kinds of rule a Rule's Type can name, from tripwire to area events.
 */
namespace Lanratra.Analytics.Contract.Enums
{
    public enum RuleType
    {
        FULL_FRAME,
        TRIPWIRE,
        AREA_OF_INTEREST,
        OTHER,
        InArea,
        EntersArea,
        LeavesArea,
        PassesArea
    }
}
