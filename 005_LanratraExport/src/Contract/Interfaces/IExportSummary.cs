using System;
using Lanratra.Export.Contract.Enums;
using Lanratra.Media.Contract.Exception;
using Lanratra.Media.Contract.Interfaces;

namespace Lanratra.Export.Contract.Interfaces
{
    /// <summary>
    /// Result of an export: its status, progress and the failing sequence with its error, if any.
    /// </summary>
    public interface IExportSummary
    {
        ExportStatus Status { get; set; }
        TimeSpan Runtime { get; set; }
        long TotalDuration { get; set; }
        long TotalPosition { get; set; }
        long Position { get; set; }
        long ExportedFrames { get; set; }
        ExportException Exception { get; }
        IExportSequence ExportSequence { get; }

        double GetPercent();
    }
}
