/*
 * Describes one tracked object in a frame: its classification and subtype, bounding box and key
 * points, motion, parent ids, path history and predicted states. Reference-type members start as
 * empty lists or a zero velocity rather than null, and the markers IdInLastFrame, BreakingRule and
 * PredictInMs start at -1. Copy clones every property into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Enums = Lanratra.Analytics.Contract.Enums;


namespace Lanratra.Analytics.Contract.DataClasses
{
    public class ObjectTrackingData
    {
        public Enums.ObjectTrackingClassification Classification { get; set; } = Enums.ObjectTrackingClassification.UNKNOWN;

        public Enums.ObjectTrackingClassificationSubtypeHuman SubtypeHuman { get; set; } = Enums.ObjectTrackingClassificationSubtypeHuman.UNKNOWN;
        public Enums.ObjectTrackingClassificationSubtypeVehicle SubtypeVehicle { get; set; } = Enums.ObjectTrackingClassificationSubtypeVehicle.UNKNOWN_VEHICLE;
        public long IdInLastFrame { get; set; } = -1;
        public Rect BoundingBox { get; set; }
        public Point CenterOfHead { get; set; }
        public Point CenterOfMass { get; set; }
        public Point CenterOfFeet { get; set; }
        public float Age { get; set; }
        public long Id { get; set; }
        public Tuple<float,float> Velocity { get; set; } = new Tuple<float, float>(0,0);
        public List<long> ParentIds { get; set; } = new List<long>();
        public int BreakingRule { get; set; } = -1;
        public long PredictInMs { get; set; } = -1;
        public List<Point> HistoryPath { get; set; } = new List<Point>();
        public List<ObjectTrackingData> PredictProperties { get; set; } = new List<ObjectTrackingData>();

        public ObjectTrackingData()
        { }

        public ObjectTrackingData(long id)
        {
            this.Id = id;
        }

        public ObjectTrackingData Copy()
        {
            // Rect and Point are structs, so the box and the three points are copied by value
            // here.
            var copy = new ObjectTrackingData
            {
                IdInLastFrame = this.IdInLastFrame,
                Classification = this.Classification,
                Id = this.Id,
                PredictInMs = this.PredictInMs,
                Age = this.Age,
                BoundingBox = this.BoundingBox,
                BreakingRule = this.BreakingRule,
                CenterOfFeet = this.CenterOfFeet,
                CenterOfHead = this.CenterOfHead,
                CenterOfMass = this.CenterOfMass
            };
            // The copy gets its own lists, so changing them leaves the source alone, but
            // PredictProperties entries stay shared instances; a list set to null makes AddRange
            // throw.
            copy.HistoryPath.AddRange(this.HistoryPath);
            copy.ParentIds.AddRange(this.ParentIds);
            copy.PredictProperties.AddRange(this.PredictProperties);
            copy.SubtypeHuman = this.SubtypeHuman;
            copy.SubtypeVehicle = this.SubtypeVehicle;
            // Tuple is immutable, so sharing the same instance is enough.
            copy.Velocity = this.Velocity;
            return copy;
        }
    }
}
