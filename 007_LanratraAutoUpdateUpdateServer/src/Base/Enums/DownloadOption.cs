namespace Lanratra.AutoUpdate.Base.Enums
{
    /// <summary>
    /// Nothing: no downloads. DoNothing: downloads, the administrator distributes them. Instant and
    /// Schedule: downloads are published at once. DownloadOnly and DownloadOnlyLocalDist are obsolete
    /// and read as DoNothing.
    /// </summary>
    public enum DownloadOption
    {
        Nothing,
        DoNothing,
        Instant,
        Schedule,
        DownloadOnly,
        DownloadOnlyLocalDist
    }
}
