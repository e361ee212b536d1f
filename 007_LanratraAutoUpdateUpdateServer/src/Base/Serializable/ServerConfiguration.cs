using Lanratra.AutoUpdate.Base.Enums;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    /// <summary>
    /// The server's settings: the client endpoints listen on Port, the administration endpoints on
    /// Port + 1; downloads come from the vendor's FTP server at DownloadServerAddress once a day at
    /// TimeDownloadFromInternet (milliseconds after midnight).
    /// </summary>
    public class ServerConfiguration
    {
        public int Port { get; set; } = 8443;
        /// <summary>
        /// In minutes.
        /// </summary>
        public double SendConnectionTimeout { get; set; } = 30;
        public Bundle MainBundle { get; set; }
        public DownloadOption DownloadFromInternet { get; set; } = DownloadOption.DoNothing;
        public long TimeDownloadFromInternet { get; set; } = 2 * 60 * 60 * 1000;
        public bool ExplicitDownloadUpdate { get; set; }
        public bool OnlinePatchesAvailable { get; set; }
        public bool OnlineUpdatesAvailable { get; set; }
        public string DownloadServerAddress { get; set; } = "ftp://127.0.0.1";
        public string DownloadServerUser { get; set; } = "anonymous";
        public string DownloadServerPassword { get; set; } = "";
        public bool DownloadServerSsl { get; set; }
    }
}
