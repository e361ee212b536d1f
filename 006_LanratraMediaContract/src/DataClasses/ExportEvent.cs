/*
 * Immutable record of one exported clip: the camera, its start and stop times and the file name,
 * all fixed at construction.
 */
using System;
using Lanratra.Media.Contract.Interfaces;

namespace Lanratra.Media.Contract.DataClasses
{
    public class ExportEvent : IExportEvent
    {
        public ExportEvent(ICameraIdentifier camera, DateTime start, DateTime stop, string filename)
        {
            // Only the camera is checked here; the times and file name are stored exactly as
            // given.
            Camera = camera ?? throw new ArgumentNullException(nameof(camera));
            Start = start;
            Stop = stop;
            Filename = filename;
        }

        public ICameraIdentifier Camera { get; }
        public DateTime Start { get; }
        public DateTime Stop { get; }
        public string Filename { get; }
    }
}
