/*
 * Two-state camera result for an export; Error is 0, so default values read as Error.
 */
namespace Lanratra.Media.Contract.Enums
{
    public enum ExportCameraStatus
    {
        Error = 0,
        Ok = 1
    }
}
