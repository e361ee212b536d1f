using System;
using Lanratra.Media.Contract.Interfaces;

namespace Lanratra.Media.Contract.DataClasses
{
    /// <summary>
    /// Identifies a camera uniquely by 
    /// 
    /// - CameraId: Unique identification of utServerCameraProperty
    /// - CameraName: String representation of the name of the camera.Just used for diagnosis purpose to be able to log the name instead of an id.For something meaningfull in the log file.
    /// - InstallationId: GUID that stands for installation and is like a camera namespace
    /// </summary>
    public class CameraIdentifier : ICameraIdentifier
    {
        /// <summary>
        /// Only cameraId is validated; cameraName may be null and installationId may be Guid.Empty.
        /// </summary>
        public CameraIdentifier(long cameraId, string cameraName, Guid installationId)
        {
            // Zero and negative ids are rejected, so any constructed identifier has CameraId of at
            // least 1.
            if (cameraId <= 0)
            {
                throw new ArgumentException("CameraIdentifier is bad!");
            }

            CameraId = cameraId;
            // The name is kept only for logging and plays no part in identity.
            CameraName = cameraName;
            InstallationId = installationId;
        }

        public long CameraId { get; }
        public string CameraName { get; }
        public Guid InstallationId { get; }
    }
}
