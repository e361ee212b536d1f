/*
 * Bit flags for a tracked object's kind, so kinds combine, e.g. HUMAN | FACE = 0x9; no member is
 * zero.
 */
using System;

namespace Lanratra.Analytics.Contract.Enums
{
    [Flags]
    public enum ObjectTrackingClassification
    {
        HUMAN = 0x1,
        VEHICLE = 0x2,
        UNKNOWN = 0x4,
        FACE = 0x8,
        TEXT = 0x10,
        LEFT_STATIONARY_OBJECT = 0x20,
        EMPTY_PLACE_OF_A_TAKEN_STATIONARY_OBJECT = 0x40,
        TAKEN_OBJECT = 0x80,
        ANIMAL = 0x100
    }
}
