// Stands in for the VCA plugin API (SeeTec.VcaApi): its data classes and enums, with the members the
// Lanratra analytics adapter reads. Members the adapter hands straight on have the contract's types.
using System;
using System.Collections.Generic;
using System.Windows;
using Lanratra.Analytics.Contract.Enums;

namespace SeeTec.VcaApi
{
    public enum DeviceType
    {
        DeviceLocal,
        DeviceRemote
    }

    public enum MetaDataMode
    {
        MDMSync,
        MDMAsync
    }

    public enum RuleType
    {
        RuleAllInfoInAll,
        RuleEnterLimitedById,
        RuleLeaveLimitedById,
        RuleCrossLine
    }

    public class Rule
    {
        public long ID { get; set; } = -1;

        public string ThirdPartyID { get; set; } = "";

        public string Name { get; set; } = "";

        public string Description { get; set; } = "";

        public bool Enabled { get; set; } = true;

        public RuleType Type { get; set; }

        public List<RulePrimitive> Primitives { get; set; } = new List<RulePrimitive>();
    }

    public class RulePrimitive
    {
        /// <summary>
        /// Polygon corners in frame pixels.
        /// </summary>
        public List<Point> PolyPoints { get; set; } = new List<Point>();
    }

    public class TrackingObject
    {
        public long ID { get; set; }

        public long IdInLastFrame { get; set; } = -1;

        public Rect Boundingbox { get; set; }

        public Point CenterOfHead { get; set; }

        public Point CenterOfMass { get; set; }

        public Point CenterOfFeet { get; set; }

        public Tuple<float, float> Velocity { get; set; } = new Tuple<float, float>(0, 0);

        public float Age { get; set; }

        public List<long> ParentIds { get; set; } = new List<long>();

        /// <summary>
        /// Index of the first rule the object breaks, -1 for none.
        /// </summary>
        public int BreakingRule { get; set; } = -1;

        public long PredictInMs { get; set; } = -1;

        public List<Point> HistoryPath { get; set; } = new List<Point>();

        public ObjectTrackingClassification Classification { get; set; } = ObjectTrackingClassification.UNKNOWN;

        public ObjectTrackingClassificationSubtypeHuman SubtypeHuman { get; set; }

        public ObjectTrackingClassificationSubtypeVehicle SubtypeVehicle { get; set; }
    }

    /// <summary>
    /// The objects found in one frame; Time is in milliseconds since 1970-01-01 UTC.
    /// </summary>
    public class MetaData
    {
        public long Time { get; set; }

        public List<TrackingObject> Targets { get; set; } = new List<TrackingObject>();
    }

    public class Alert
    {
        /// <summary>
        /// Index of the broken rule in the channel's Rules.
        /// </summary>
        public int AlertingRuleIndex { get; set; }

        public long TimeOfEvent { get; set; }

        /// <summary>
        /// Left null by current plugins, which send the object as metadata.
        /// </summary>
        public TrackingObject TObject { get; set; }
    }
}
