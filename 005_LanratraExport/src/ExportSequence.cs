/*
 * Describes one camera's slice of an export: its time range, privacy-mask choice, media
 * definitions and image processors. Split derives a sequence for a sub-range that keeps the
 * parent's SequenceId and settings, so the pieces of a split export stay identifiable as one
 * sequence.
 */
using Lanratra.Media.Contract.DataClasses;
using Lanratra.Media.Contract.Interfaces;
using System;
using System.Collections.Generic;

namespace Lanratra.Export
{
    public class ExportSequence : IExportSequence, IUniqueSequence
    {
        public ExportSequence(ICameraIdentifier camera, IExportRange exportRange, bool suppressPrivacyMask)
        {
            Camera = camera ?? throw new ArgumentNullException(nameof(camera));
            StartTime = exportRange.Start;
            StopTime = exportRange.Stop;
            SuppressPrivacyMask = suppressPrivacyMask;
            SequenceId = Guid.NewGuid();
            // Duration is copied from the range rather than computed as StopTime minus StartTime,
            // so it reflects whatever the range reports.
            Duration = exportRange.Duration;
        }

        public Guid SequenceId
        {
            get; private set;
        }

        public ICameraIdentifier Camera
        {
            get; set;
        }
        public long StartTime
        {
            get; set;
        }
        public long StopTime
        {
            get; set;
        }

        public VideoDefinition VideoDefinition
        {
            get; set;
        }

        public AudioDefinition AudioDefinition
        {
            get; set;
        }

        public long Duration { get; }
        public List<IImageProcessor> ImageProcessors { get; set; } = new List<IImageProcessor>();

        public bool SuppressPrivacyMask
        {
            get; set;
        }

        public IExportSequence Split(IExportRange exportRange)
        {
            // The initializer runs after the constructor, replacing its fresh Guid with the
            // parent's SequenceId; ImageProcessors is assigned by reference, so parent and split
            // share one list.
            return new ExportSequence(Camera, exportRange, SuppressPrivacyMask)
            {
                SequenceId = SequenceId,
                AudioDefinition = AudioDefinition,
                VideoDefinition = VideoDefinition,
                ImageProcessors = ImageProcessors
            };
        }
    }
}
