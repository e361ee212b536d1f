/*
 * Disposable service with a cancellable RunService task. It offers separate online checks and
 * downloads for patches and updates, and saves the update and patch lists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanratra.AutoUpdate.UpdateServer.Services
{
    public interface IDownloadSchedulerService : IDisposable
    {
        Task RunService(CancellationToken cancellationToken);
        bool CheckForPatchesOnline();
        bool CheckForUpdatesOnline();
        bool CheckAndDownloadPatches();
        bool CheckAndDownloadUpdates();
        bool WriteUpdateAndPatchListInformation();
    }
}
