/*
 * Read-only view of an exported clip: camera, start and stop times, and file name.
 */
using System;

namespace Lanratra.Media.Contract.Interfaces
{
    public interface IExportEvent
    {
        ICameraIdentifier Camera { get; }

        DateTime Start { get; }

        DateTime Stop { get; }

        string Filename { get; }
    }
}
