using System;
using Lanratra.Analytics.Contract.Enums;

#pragma warning disable IDE0078

namespace Lanratra.Analytics.Contract.DataClasses
{
    /// <summary>
    /// Serializable, so renaming or retyping fields breaks payloads that were stored or sent
    /// before.
    /// </summary>
    [Serializable]
    public class LprData
    {
        public string LicensePlate { get; set; } // the license plate, excluding the country code (if that is known)

        public CountryCode CountryCode { get; set; }

        public DateTime TimeStamp { get; set; }

        public string LaneId { get; set; } // empty, if unknown or no lane defined

        public string Zone { get; set; } // empty, if unknown or no zone defined

        /// <summary>
        /// Valid values are 0 to 100. 0 means unknown. An int cannot hold UINT_MAX, so zero
        /// confidence cannot be expressed by that value here.
        /// </summary>
        public int Confidence { get; set; }     // 0-100%, UINT_MAX --> zeroconfidence, 0 == don't know

        public int Speed { get; set; }       // speed in [km/h], 0 --> do not know

        public Direction Direction { get; set; } = Direction.UNKNOWN; // direction

        public Color PlateColor { get; set; } // plate color

        public Color TextColor { get; set; } // text color

        /// <summary>
        /// Null when no image was grabbed.
        /// </summary>
        public byte[] ImageData { get; set; } // if the grabbed image is available

        public string[] AdditionalStringData { get; set; }

        public int[] AdditionalIntegerData { get; set; }
    }
}
