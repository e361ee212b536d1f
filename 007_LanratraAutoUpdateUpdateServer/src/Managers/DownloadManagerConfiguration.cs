/*
 * Holds fixed settings for one DownloadManager: the server address and login, the remote directory
 * and versions to scan, the file names to accept, and the local directory to store them in.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.UpdateServer.Managers
{
    public class DownloadManagerConfiguration
    {
        /// <summary>
        /// RemoteDirectory is compared with these values using case-sensitive Equals to decide
        /// whether update or patch information is consulted. Any other value skips both checks.
        /// </summary>
        public const string UPDATES_REMOTE_DIRECTORY = "updates";
        public const string PATCHES_REMOTE_DIRECTORY = "patches";

        /// <summary>
        /// Only bundleInformation is checked for null. The lists are kept by reference, so later
        /// changes the caller makes to them show up in ValidVersions and ValidFiles.
        /// </summary>
        public DownloadManagerConfiguration(BundleInformation bundleInformation, Uri downloadAddress, NetworkCredential credential, bool useSsl, string remoteDirectory, string downloadDirectory, List<string> validVersions, List<string> validFiles)
        {
            BundleInformation = bundleInformation ?? throw new ArgumentNullException(nameof(bundleInformation));
            DownloadAddress = downloadAddress;
            Credential = credential;
            SslEnabled = useSsl;
            RemoteDirectory = remoteDirectory;
            DownloadDirectory = downloadDirectory;
            ValidVersions = validVersions;
            ValidFiles = validFiles;
        }

        public string RemoteDirectory { get; }

        public BundleInformation BundleInformation { get; }

        public Uri DownloadAddress { get; }

        public NetworkCredential Credential { get; }

        public bool SslEnabled { get; }

        public string DownloadDirectory { get; }

        public List<string> ValidFiles { get; }

        public List<string> ValidVersions { get; }
    }
}
