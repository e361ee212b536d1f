/*
 * Read-only camera identity: numeric id, display name and installation GUID.
 */
using System;

namespace Lanratra.Media.Contract.Interfaces
{
    public interface ICameraIdentifier
    {
        long CameraId { get; }
        string CameraName { get; }
        Guid InstallationId { get; }
    }
}
