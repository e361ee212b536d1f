using System;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Extensions;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    /// <summary>
    /// One update of a bundle's product: Path is the folder its files lie in.
    /// </summary>
    public class UpdateInformation
    {
        public Bundle Bundle { get; set; }
        public Product Product { get; set; }
        public bool Available { get; set; }
        public string[] Md5sum { get; set; } = new string[0];
        public string Path { get; set; }
        public string Version { get; set; }
        // Answered trimmed: Mono's JSON serializer throws on DateTime.MinValue/MaxValue outside UTC.
        private DateTime _updateDateTime, _downloadDateTime;

        public DateTime UpdateDateTime { get => _updateDateTime.TrimMinMax(); set => _updateDateTime = value; }
        public DateTime DownloadDateTime { get => _downloadDateTime.TrimMinMax(); set => _downloadDateTime = value; }
        public bool NoDownload { get; set; }
        public bool NoPatchOrUpdate { get; set; }
        public bool ExplicitTriggered { get; set; }
        public Guid Guid { get; set; }
    }
}
