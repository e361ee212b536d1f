/*
 * Records the outcome of an export: a status, optionally the exception and the sequence it
 * concerns, plus progress counters the caller sets after construction. GetPercent and ToString
 * turn those counters into a percentage and a short text report.
 */
using Lanratra.Export.Contract.Enums;
using Lanratra.Export.Contract.Interfaces;
using Lanratra.Media.Contract.Exception;
using Lanratra.Media.Contract.Interfaces;
using System;

namespace Lanratra.Export
{
    public class ExportSummary : IExportSummary
    {
        public ExportSummary(ExportStatus status)
        {
            this.Status = status;
        }
        public ExportSummary(ExportStatus status, ExportException exception)
        {
            this.Status = status;
            this.Exception = exception;
        }

        public ExportSummary(ExportStatus status, ExportException exception, IExportSequence exportSequence)
        {
            this.Status = status;
            this.Exception = exception;
            this.ExportSequence = exportSequence;
        }

        public ExportStatus Status { get; set; }
        public TimeSpan Runtime { get; set; }
        public long TotalDuration { get; set; }
        public long TotalPosition { get; set; }
        public long Position { get; set; }
        public long ExportedFrames { get; set; }
        public ExportException Exception { get; }
        public IExportSequence ExportSequence { get; }

        public double GetPercent()
        {
            // For TotalPosition 30000 and TotalDuration 120000 this gives 25; a TotalDuration of 0
            // yields Infinity, or NaN when TotalPosition is also 0.
            return TotalPosition / (double)TotalDuration * 100;
        }

        public override string ToString()
        {
            // TotalDuration is divided by 1000 to give seconds, so 90500 prints as 90.5.
            String report = String.Format("Duration (in sec): {0} / ", System.Math.Round((TotalDuration / 1000.0), 3));
            report += String.Format("Running time: {0}min\n\r", System.Math.Round(Runtime.TotalMinutes, 2));
            // Only summaries built with an exception add the error line.
            if (Exception != null)
            {
                report += "Error message: '" + Exception.Message + "'";
            }

            return report;
        }
    }
}
