/*
 * Mirrors ZIP files for one bundle from an FTP server into a local download directory, with one
 * remote subdirectory per accepted version. CheckForNewFiles asks synchronously whether any
 * accepted remote file is missing locally, differs in size, or is absent from the update or patch
 * information. StartDownloadTask runs the same listing as a separate task, downloads every file
 * that qualifies while reporting progress, and then hands the files it fetched to
 * DownloadFinishedCallback. Failed downloads are collected so that a later DeleteCorruptFiles call
 * can remove them. ErrorOccur and both file lists are instance state, reset when a check or pass
 * starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Lanratra.AutoUpdate.Base.Extensions;
using Lanratra.AutoUpdate.Base.Helper;
using Lanratra.AutoUpdate.Base.Serializable;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.Managers
{
    public class DownloadManager : IDownloadManager
    {
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(DownloadManager));
        private const int DOWNLOAD_BUFFER_SIZE = 2048;
        /// <summary>
        /// Holds local paths whose download threw. The list is cleared only when a new pass starts,
        /// so DeleteCorruptFiles must run after one pass and before the next to see them.
        /// </summary>
        private readonly List<IFileInfo> _corruptFiles = new List<IFileInfo>();
        /// <summary>
        /// Cleared at the start of each pass, so DownloadFinishedCallback gets that pass's files only.
        /// </summary>
        private readonly List<IFileInfo> _downloadedFiles = new List<IFileInfo>();
        private readonly IFileSystem _fileSystem;
        private readonly DownloadManagerConfiguration _configuration;
        private readonly IDataAccessManager _dataAccessManager;

        public DownloadManager(IFileSystem fileSystem, IDataAccessManager dataAccessManager, DownloadManagerConfiguration configuration)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _dataAccessManager = dataAccessManager ?? throw new ArgumentNullException(nameof(dataAccessManager));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public DownloadManagerConfiguration Configuration => _configuration;

        public Action<List<IFileInfo>> DownloadFinishedCallback { get; set; }

        /// <summary>
        /// Receives the current file's percentage, the number of files already finished in this
        /// version, and the total number of files to fetch for this version.
        /// </summary>
        public Action<int, int, int> DownloadPercentage { get; set; }

        /// <summary>
        /// Set when the listing or processing of a whole version fails. A single file that fails to
        /// download does not set it.
        /// </summary>
        public bool ErrorOccur { get; private set; }

        public void StartDownloadTask()
        {
            // Returns without waiting. The outcome is visible only through the callbacks,
            // ErrorOccur and the corrupt file list.
            Task.Factory.StartNew(StartDownload);
        }

        /// <summary>
        /// Returns true at the first version that has at least one file to download. An exception
        /// in one version is logged, sets ErrorOccur and moves on to the next version. A false
        /// result can therefore mean either that nothing is new or that every check failed.
        /// </summary>
        public bool CheckForNewFiles()
        {
            ErrorOccur = false;

            foreach (var currentVersion in _configuration.ValidVersions)
            {
                _log.Info("CheckForNewFiles",
                    $"Looking for {_configuration.BundleInformation.Description} with version {_configuration.BundleInformation.Version} in {_configuration.RemoteDirectory} with version {currentVersion}...");
                try
                {
                    // Lists the bundle's remote directory, fetched again for each version.
                    var remoteDirectories = GetFilesAndDirectories(_configuration.DownloadAddress.Combine(_configuration.RemoteDirectory));

                    // The directory must be named after the version; listings may prefix it with
                    // the parent directory, so "1.2" matches "1.2" or "updates/1.2" but not "1.2.3".
                    if (remoteDirectories.Any(d => d == currentVersion || d.EndsWith("/" + currentVersion)) == false)
                    {
                        _log.Info("CheckForNewFiles",
                            $"No remote directory for {_configuration.RemoteDirectory}/{currentVersion} found!");
                        continue;
                    }

                    // For example, version 1.2 with RemoteDirectory "updates" builds
                    // DownloadAddress combined with "updates" and "1.2".
                    var pathUri = _configuration.DownloadAddress.Combine(_configuration.RemoteDirectory, currentVersion);
                    var files = GetValidFiles(pathUri, currentVersion, ".zip");

                    if (ExistsNewRemoteFiles(pathUri, files)) return true;
                }
                catch (Exception ex)
                {
                    _log.Error("CheckForNewFiles", ex.Message);
                    ErrorOccur = true;
                }
            }

            return false;
        }

        private void StartDownload()
        {
            ErrorOccur = false;
            _corruptFiles.Clear();
            _downloadedFiles.Clear();

            foreach (var currentVersion in _configuration.ValidVersions)
            {
                _log.Info("StartDownload",
                    $"Starting download of {_configuration.RemoteDirectory} for {_configuration.BundleInformation.Description} with version {currentVersion}...");

                StartDownloadVersion(currentVersion);
            }

            // Invoked once after all versions, even when some or all of them failed. The list
            // passed is this field itself, so the next pass clears what the receiver holds.
            DownloadFinishedCallback?.Invoke(_downloadedFiles);
        }

        /// <summary>
        /// Handles one version. A missing version directory returns silently, while any exception
        /// outside the per-file loop is logged and sets ErrorOccur.
        /// </summary>
        private void StartDownloadVersion(string currentVersion)
        {
            try
            {
                var remoteDirectories = GetFilesAndDirectories(_configuration.DownloadAddress.Combine(_configuration.RemoteDirectory));

                if (remoteDirectories.Any(d => d == currentVersion || d.EndsWith("/" + currentVersion)) == false)
                {
                    return;
                }

                _log.Info("StartDownloadVersion", $"Found correct download directory on ftp server for {_configuration.RemoteDirectory} of bundle {_configuration.BundleInformation.Description} with version {currentVersion}.");

                var pathUri = _configuration.DownloadAddress.Combine(_configuration.RemoteDirectory, currentVersion);

                var files = GetValidFiles(pathUri, currentVersion, ".zip");

                if (files.Any())
                {
                    _log.Info("StartDownloadVersion", $"Following {_configuration.RemoteDirectory} found: ");
                    foreach (var file in files)
                        _log.Info("StartDownloadVersion", $" - {file}");
                }

                // After this filter, only files that need a download remain. Building it costs one
                // FTP size request per listed file.
                var filesAndSizes = GetFileSizeList(currentVersion, files);

                // Counts only successful files. The count is reported as progress, so a skipped or
                // failed file leaves it unchanged.
                var downloaded = 0;
                foreach (Tuple<string, long> fileAndSize in filesAndSizes)
                {
                    _log.Info("StartDownloadVersion", $"Starting download of {fileAndSize}...");

                    long fileSize = fileAndSize.Item2;

                    // ReSharper disable once PossibleNullReferenceException
                    if (new FileHelper(_fileSystem).HasDirectoryEnoughDiskSpace(_fileSystem.DirectoryInfo.New(_configuration.DownloadDirectory), fileSize) == false)
                    {
                        _log.Error("StartDownloadVersion", $"Not enough disk space available for file {fileAndSize.Item1}! File not downloaded!");
                        continue;
                    }

                    // A relative DownloadDirectory is resolved through System.IO.DirectoryInfo
                    // against the process's current directory.
                    var localFilename = _fileSystem.Path.Combine(new DirectoryInfo(_configuration.DownloadDirectory).FullName, fileAndSize.Item1);

                    try
                    {
                        // The response stays open while the file is written, and the using block
                        // releases it after success or failure.
                        using (var response = GetFtpResponse(_configuration.DownloadAddress.Combine(_configuration.RemoteDirectory, currentVersion, fileAndSize.Item1), WebRequestMethods.Ftp.DownloadFile))
                        {
                            var file = DownloadFile(response, localFilename, fileSize, downloaded, filesAndSizes.Count);
                            _downloadedFiles.Add(file);
                            downloaded++;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("StartDownload", $"Failed to download {fileAndSize.Item1}! Message: {ex}");
                        // Any failure, including a size mismatch found by DownloadFile, records
                        // the local path for DeleteCorruptFiles, whether or not a file was
                        // created.
                        _corruptFiles.Add(_fileSystem.FileInfo.New(localFilename));
                    }
                }

                _log.Info("StartDownloadVersion", $"Downloading of {downloaded} files for {_configuration.BundleInformation.Description} finished.");
            }
            catch (Exception ex)
            {
                _log.Error("StartDownloadVersion", $"Exception in StartDownloadVersion! Message: {ex}");
                ErrorOccur = true;
            }
        }

        /// <summary>
        /// Keeps a file when it is missing locally, its local length differs from the remote size,
        /// or it is absent from the update or patch information. For example, a local file of 1000
        /// bytes against a remote 1024 is kept, while an equal-sized file that is already listed is
        /// dropped. Each information check passes automatically for the other remote directory, so
        /// only one of them applies per configuration.
        /// </summary>
        private List<Tuple<string, long>> GetFileSizeList(string currentVersion, List<string> fileList)
        {
            List<Tuple<string, long>> returnList = new List<Tuple<string, long>>();

            foreach (var fileName in fileList)
            {
                _log.Info("StartDownloadVersion", $"Getting file size for {fileName}...");
                var fileSize = GetFileLength(_configuration.DownloadAddress.Combine(_configuration.RemoteDirectory, currentVersion, fileName));
                // 1048576 bytes is one MB, so integer division logs any size below 1 MB as 0.
                _log.Info("StartDownloadVersion", $"Got following file size: {fileSize / 1048576} MB ");

                var file = _fileSystem.FileInfo.New(_fileSystem.Path .Combine(_configuration.DownloadDirectory, fileName));

                if (file.Exists == false || file.Length != fileSize || ExistsInUpdateInformation(fileName) == false ||
                    ExistsInPatchInformationList(fileName) == false)
                    returnList.Add(new Tuple<string, long>(fileName, fileSize));
            }

            return returnList;
        }

        /// <summary>
        /// Stops at the first file that needs a download, and later files are not checked. Every
        /// skipped file before it is logged.
        /// </summary>
        private bool ExistsNewRemoteFiles(Uri pathUri, List<string> files)
        {
            _log.Info("GetValidFiles", $"Found following {_configuration.RemoteDirectory} for bundle {_configuration.BundleInformation.Description} online:");

            foreach (var file in files)
            {
                if (ExistsNewRemoteFile(pathUri, file))
                {
                    return true;
                }
                else
                {
                    _log.Info("ExistsNewRemoteFiles", $" -> {file} skipped. Already exists locally.");
                }
            }

            return false;
        }

        /// <summary>
        /// A missing local file returns true without a server request. Otherwise one size request
        /// comes before the two list checks.
        /// </summary>
        private bool ExistsNewRemoteFile(Uri pathUri, string file)
        {
            var localFilename = _fileSystem.Path .Combine(_configuration.DownloadDirectory, file);
            var fileInfo = _fileSystem.FileInfo.New(localFilename);

            if (fileInfo.Exists == false)
            {
                _log.Info("ExistsNewRemoteFiles", $" -> {file} doesn't exists locally. File will be downloaded.");
                return true;
            }

            if (GetFileLength(pathUri.Combine(file)) != fileInfo.Length)
            {
                _log.Info("ExistsNewRemoteFiles", $" -> {file} file size is not equal to local file size. File will be downloaded again.");
                return true;
            }

            if (ExistsInPatchInformationList(file) == false)
            {
                _log.Info("ExistsNewRemoteFiles", $" -> {file} doesn't exists in patchInformation. File will be downloaded again.");
                return true;
            }

            if (ExistsInUpdateInformation(file) == false)
            {
                _log.Info("ExistsNewRemoteFiles", $" -> {file} doesn't exists in updateInformation. File will be downloaded again.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies only when RemoteDirectory equals "updates" exactly, case included; otherwise it
        /// returns true. For the bundle's entries, each Path gets ".zip" appended and is cut to its
        /// file name. For example, Path C:\data\Core_1.2 yields Core_1.2.zip, which matches the
        /// file Core_1.2.zip, ignoring case.
        /// </summary>
        private bool ExistsInUpdateInformation(string fileName)
        {
            if (_configuration.RemoteDirectory.Equals(DownloadManagerConfiguration.UPDATES_REMOTE_DIRECTORY))
            {
                return _dataAccessManager.UpdateListInformationDAO.DataObject.UpdateList.Where(u => u.Bundle == _configuration.BundleInformation.Bundle).Select(u => _fileSystem.FileInfo.New(u.Path + ".zip").Name).ToList().Any(u => u.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
            }

            return true;
        }

        /// <summary>
        /// Applies only to the "patches" directory. It looks through every string in the Md5sum
        /// collections of the bundle's patch entries for one ending with the file name, ignoring
        /// case.
        /// </summary>
        private bool ExistsInPatchInformationList(string fileName)
        {
            if (_configuration.RemoteDirectory.Equals(DownloadManagerConfiguration.PATCHES_REMOTE_DIRECTORY))
            {
                return _dataAccessManager.PatchListInformationDAO.DataObject.PatchList.Where(p => p.Bundle == _configuration.BundleInformation.Bundle).SelectMany(p => p.Md5sum).Any(u => u.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
            }

            return true;
        }

        /// <summary>
        /// Reads a name-list reply line by line. Reading stops at the end of the stream or at the
        /// first empty line, and entries are kept exactly as the server sends them.
        /// </summary>
        private List<string> GetFilesAndDirectories(Uri uri)
        {
            List<string> result = new List<string>();

            using (FtpResponse response = GetFtpResponse(uri, WebRequestMethods.Ftp.ListDirectory))
            {
                string line;

                while (!string.IsNullOrEmpty((line = response.StreamReader.ReadLine())))
                    result.Add(line);
            }

            return result;
        }

        /// <summary>
        /// Uses the FTP size command, whose answer arrives as the response's ContentLength.
        /// </summary>
        private long GetFileLength(Uri uri)
        {
            long fileSize;
            using (var response = GetFtpResponse(uri, WebRequestMethods.Ftp.GetFileSize))
            {
                fileSize = response.FtpWebResponse.ContentLength;
            }

            return fileSize;
        }

        /// <summary>
        /// Bundles the response, its stream and a reader over that stream, so one using block
        /// releases all three.
        /// </summary>
        private class FtpResponse : IDisposable
        {
            public StreamReader StreamReader { get; }
            public FtpWebResponse FtpWebResponse { get; }
            public Stream ResponseStream { get; }

            public void Dispose()
            {
                StreamReader?.Dispose();
                FtpWebResponse?.Dispose();
                ResponseStream?.Dispose();
            }

            public FtpResponse(FtpWebResponse ftpWebResponse, Stream responseStream, StreamReader streamReader)
            {
                StreamReader = streamReader;
                ResponseStream = responseStream;
                FtpWebResponse = ftpWebResponse;
            }
        }

        /// <summary>
        /// Builds one request per call with the configured credentials and SSL flag and no proxy,
        /// then blocks until the server answers. FtpWebRequest throws a WebException for error
        /// replies such as a missing file or directory.
        /// </summary>
        private FtpResponse GetFtpResponse(Uri uri, string method)
        {
            var ftpWebRequest = (FtpWebRequest)WebRequest.Create(uri);
            ftpWebRequest.Method = method;
            ftpWebRequest.Credentials = _configuration.Credential;
            ftpWebRequest.EnableSsl = _configuration.SslEnabled;
            ftpWebRequest.Proxy = null;

            // ServicePointManager.ServerCertificateValidationCallback is process-wide. Assigning
            // it here affects every later TLS connection in the application domain, not only this
            // request.
            if (ftpWebRequest.EnableSsl)
                ServicePointManager.ServerCertificateValidationCallback = AcceptCertificate;

            FtpWebResponse ftpdResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
            Stream responseStream = ftpdResponse.GetResponseStream();
            // A null stream throws here, so callers always receive a reader.
            StreamReader streamReader = new StreamReader(responseStream ?? throw new InvalidOperationException("responseStream is null"));

            return new FtpResponse(ftpdResponse, responseStream, streamReader);
        }

        /// <summary>
        /// Accepts a listed name only when all of these hold: it is not "." or "..", it contains
        /// the pattern anywhere, it stays inside the download directory once the version prefix is
        /// removed, and it contains one of the ValidFiles entries as a substring.
        /// </summary>
        private List<string> GetValidFiles(Uri uri, string currentVersion, string pattern)
        {
            List<string> result = new List<string>();

            using (FtpResponse response = GetFtpResponse(uri, WebRequestMethods.Ftp.ListDirectory))
            {
                string fileName;
                while (!string.IsNullOrEmpty(fileName = response.StreamReader.ReadLine()))
                {
                    if (fileName.Equals("..") || fileName.Equals(".") || fileName.Contains(pattern) == false)
                        continue;

                    // Listings may return "version/name". For example, "1.2/Core_1.2.zip" becomes
                    // "Core_1.2.zip". Replace removes every occurrence of "1.2/" in the name, not
                    // only the prefix.
                    if (fileName.Contains(currentVersion + "/"))
                    {
                        fileName = fileName.Replace(currentVersion + "/", "");
                    }

                    if (IsInsideDownloadDirectory(fileName) == false)
                    {
                        _log.Warn("GetValidFiles", $"File {fileName} is ignored for bundle {_configuration.BundleInformation.Description}, it would be stored outside of the download directory!");
                        continue;
                    }

                    if (_configuration.ValidFiles.Any(f => fileName.Contains(f)))
                    {
                        result.Add(fileName);
                    }
                    else
                    {
                        _log.Debug("GetValidFiles", $"File {fileName} is ignored for bundle {_configuration.BundleInformation.Description}!");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves the name against the download directory, using "." when none is set. The name
        /// is accepted only if the result still starts with that directory, ignoring case.
        /// </summary>
        private bool IsInsideDownloadDirectory(string fileName)
        {
            var directory = string.IsNullOrEmpty(_configuration.DownloadDirectory) ? "." : _configuration.DownloadDirectory;
            var baseDirectory = _fileSystem.Path.GetFullPath(directory);
            // The trailing separator stops a sibling such as C:\dl2 from matching C:\dl by prefix.
            // A name like ..\x.zip resolves above the directory and is rejected.
            if (!baseDirectory.EndsWith(_fileSystem.Path.DirectorySeparatorChar.ToString()))
                baseDirectory += _fileSystem.Path.DirectorySeparatorChar;

            var fullPath = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(baseDirectory, fileName));
            return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
        }

        // return Value contains the actual size of the downloaded file
        private IFileInfo DownloadFile(FtpResponse response, string localFilename, long expectedFileSize, int filesDownloaded, int totalFiles)
        {
            IFileInfo result;

            try
            {
                if (localFilename == null) throw new ArgumentNullException(nameof(localFilename));

                // Truncate overwrites a previous partial or outdated copy, and CreateNew is used
                // otherwise.
                var fileMode = FileMode.CreateNew;
                if (_fileSystem.File.Exists(localFilename)) fileMode = FileMode.Truncate;

                _log.Info("DownloadFile", "Downloading " + localFilename + "...");

                // Bytes are written through System.IO.FileStream, so this step works on the real
                // disk whichever file system was injected.
                using (FileStream writeStream = new FileStream(localFilename, fileMode, FileAccess.ReadWrite))
                {
                    int percentage = 0;
                    byte[] byteBuffer = new byte[DOWNLOAD_BUFFER_SIZE];

                    int bytesRead;
                    long totalReadCount = 0;

                    while ((bytesRead = response.ResponseStream.Read(byteBuffer, 0, byteBuffer.Length)) > 0)
                    {
                        writeStream.Write(byteBuffer, 0, bytesRead);
                        totalReadCount += bytesRead;

                        // only send progress which differ from before
                        if (percentage != (int)(100d / expectedFileSize * totalReadCount))
                        {
                            percentage = (int)(100d / expectedFileSize * totalReadCount);

                            DownloadPercentage?.Invoke(percentage, filesDownloaded, totalFiles);

                            // only log big files
                            if (expectedFileSize >= 104857600) // = 100 MB
                            {
                                _log.Info("DownloadFile", $"Downloaded {percentage}% of {localFilename}...");
                            }
                        }
                    }
                }

                // Sent even when the last report inside the loop was already 100.
                DownloadPercentage?.Invoke(100, filesDownloaded, totalFiles);
                _log.Info("DownloadFile", "Downloading of " + localFilename + " finished.");
                result = _fileSystem.FileInfo.New(localFilename);

                // Only the final length is checked. A short or long file throws here and stays on
                // disk, where the caller records it as corrupt.
                if (result.Length != expectedFileSize)
                {
                    throw new Exception("File size of downloaded file is not the same than the file size on the server! File is corrupt!");
                }

                _log.Info("DownloadFile", "Size of " + localFilename + " is the same as the one on the server.");

            }
            catch (Exception ex)
            {
                // Every failure, including the size mismatch, is wrapped in a plain Exception
                // whose message holds the local path and the original exception text.
                throw new Exception($"Error occurred during download of file: {localFilename} Message: {ex}");
            }

            return result;
        }

        /// <summary>
        /// Deletes each recorded file through FileHelper. The first exception ends the loop and is
        /// logged, not thrown. The list is not cleared here, only when the next pass starts.
        /// </summary>
        public void DeleteCorruptFiles()
        {
            try
            {
                if (_corruptFiles.Any())
                {
                    _log.Warn("DeleteCorruptFiles", "Some errors occurred during download!");
                    foreach (var file in _corruptFiles)
                    {
                        _log.Info("DeleteCorruptFiles", $"File {file.FullName} is corrupted, will deleting it and try again next time.");
                        new FileHelper(_fileSystem).DeleteFile(file);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("DeleteCorruptFiles", "Exception occurred during delete of corrupt files! Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Accepts a server certificate only when validation found no SSL policy errors.
        /// </summary>
        private bool AcceptCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
