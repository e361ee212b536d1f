namespace Lanratra.Export.Contract.Enums
{
    /// <summary>
    /// Outcome of an export, as reported by an export summary.
    /// </summary>
    public enum ExportStatus
    {
        Success,
        Failed,
        Cancelled
    }
}
