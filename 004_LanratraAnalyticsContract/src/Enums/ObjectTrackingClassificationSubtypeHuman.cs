/*
 * Bit flags where UNKNOWN_GENDER is MALE | FEMALE (3) and UNKNOWN_AGE is ADULT | CHILD (12).
 */
using System;

namespace Lanratra.Analytics.Contract.Enums
{
    [Flags]
    public enum ObjectTrackingClassificationSubtypeHuman
    {
        UNKNOWN = 0,
        UNKNOWN_GENDER = 3,
        MALE = 1,
        FEMALE = 2,
        ADULT = 4,
        CHILD = 8,
        UNKNOWN_AGE = 12,
        HANDICAPPED = 16
    }
}
