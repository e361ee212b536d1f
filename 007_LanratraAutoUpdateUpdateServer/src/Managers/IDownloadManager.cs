/*
 * Contract for a download worker. It checks for new files, starts the download and deletes corrupt
 * files. It reports progress and the finished file list through callbacks set by the caller, and
 * it exposes whether an error occurred.
 */
using System;
using System.Collections.Generic;
using Lanratra.AutoUpdate.Base.Enums;
using System.IO.Abstractions;

namespace Lanratra.AutoUpdate.UpdateServer.Managers
{
    public interface IDownloadManager
    {
        // Properties
        #region Properties

        DownloadManagerConfiguration Configuration { get;}
        Action<List<IFileInfo>> DownloadFinishedCallback {  set; }
        Action<int, int, int> DownloadPercentage { set; }
        bool ErrorOccur { get; }
        #endregion

        // Methods
        #region Methods

        bool CheckForNewFiles();
        void StartDownloadTask();

        void DeleteCorruptFiles();
        #endregion
    }
}
