/*
 * Progress of a patch or update download: whether one runs, how many files, which file, and its
 * percent.
 */
namespace Lanratra.AutoUpdate.Base.Serializable
{
    public class DownloadProgress
    {
        public bool DownloadInProgress { get; set; }
        public int NumberOfDownloadableFiles { get; set; }
        public int PercentOfCurrentFileDownload { get; set; }
        public int CurrentFileDownload { get; set; }
    }
}
