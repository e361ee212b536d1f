/*
 * Plain, non-flag vehicle subtypes; zero means the subtype is unknown.
 */
namespace Lanratra.Analytics.Contract.Enums
{
    public enum ObjectTrackingClassificationSubtypeVehicle
    {
        UNKNOWN_VEHICLE = 0,
        PASSENGER_CAR = 1,
        TRUCK = 2,
        BUS = 3,
        VESSEL = 4,
        PLANE = 5,
        HELICOPTER = 6
    }
}
