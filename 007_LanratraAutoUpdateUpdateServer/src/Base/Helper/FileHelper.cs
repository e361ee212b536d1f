using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.Base.Helper
{
    /// <summary>
    /// Deletes files and folders that may be missing; a failure is logged and the rest go on.
    /// </summary>
    public class FileHelper
    {
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(FileHelper));
        private readonly IFileSystem _fileSystem;

        public FileHelper(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public void DeleteFile(string fileName) => DeleteFile(_fileSystem.FileInfo.New(fileName));

        public void DeleteFile(IFileInfo file)
        {
            try
            {
                if (file.Exists)
                {
                    file.Delete();
                    _log.Info(nameof(DeleteFile), $"Deleted {file.FullName}.");
                }
            }
            catch (Exception ex)
            {
                _log.Error(nameof(DeleteFile), $"Deleting {file.FullName} failed! Message: {ex.Message}");
            }
        }

        public void DeleteFiles(List<IFileInfo> files) => files.ForEach(DeleteFile);

        /// <summary>
        /// Deletes the files of the folder itself that match the pattern, not those of its subfolders.
        /// </summary>
        public void DeleteFiles(string directory, string searchPattern)
        {
            if (_fileSystem.Directory.Exists(directory))
                DeleteFiles(new List<IFileInfo>(_fileSystem.DirectoryInfo.New(directory).GetFiles(searchPattern)));
        }

        public void DeleteDirectories(List<IDirectoryInfo> directories)
        {
            foreach (var directory in directories)
            {
                try
                {
                    if (directory.Exists)
                    {
                        directory.Delete(true);
                        _log.Info(nameof(DeleteDirectories), $"Deleted {directory.FullName}.");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(nameof(DeleteDirectories), $"Deleting {directory.FullName} failed! Message: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Whether the drive holding the folder has the given number of bytes free.
        /// </summary>
        public bool HasDirectoryEnoughDiskSpace(IDirectoryInfo directory, long size)
        {
            return _fileSystem.DriveInfo.New(directory.Root.FullName).AvailableFreeSpace >= size;
        }
    }
}
