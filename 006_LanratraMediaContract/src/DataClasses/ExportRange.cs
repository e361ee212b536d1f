/*
 * Immutable time span held as two long stamps, with the duration between them stored alongside;
 * both constructors reject a zero start and a non-positive length.
 */
using System;
using Lanratra.Media.Contract.Interfaces;

namespace Lanratra.Media.Contract.DataClasses
{
    public class ExportRange : IExportRange
    {
        public long Start { get; }
        public long Stop { get; }
        public long Duration { get; }

        /// <summary>
        /// Checks run in order: zero start, zero stop, equal values, then reversed; for example
        /// start 5000 and stop 8000 give Duration 3000.
        /// </summary>
        public ExportRange(long start, long stop)
        {
            if (start == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(start), "start can not be zero");
            }

            if (stop == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(stop), "stop can not be zero");
            }

            if (start == stop)
            {
                throw new ArgumentException("start and stop time can not be the same value");
            }

            if (start > stop)
            {
                throw new ArgumentException("start can not be greater than stop");
            }

            Start = start;
            Stop = stop;
            Duration = stop - start;
        }

        /// <summary>
        /// Derives stop from start plus the duration, treating start as milliseconds, so stop
        /// itself is not checked for zero here.
        /// </summary>
        public ExportRange(long start, TimeSpan duration)
        {
            if (start == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(start), "start can not be zero");
            }

            if (duration.TotalMilliseconds <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(duration), $"duration is out of range {duration.TotalMilliseconds} ms");
            }

            Start = start;
            // The cast truncates fractional milliseconds: start 1000 with 1.7 ms gives Stop 1001
            // and Duration 1, and a duration under 1 ms gives Duration 0.
            Stop = start + (long) duration.TotalMilliseconds;
            Duration = (long) duration.TotalMilliseconds;
        }
    }
}
