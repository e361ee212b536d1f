using System;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Extensions;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    /// <summary>
    /// The patches of a bundle: Path is their folder, Md5sum holds one md5 line per patch file.
    /// </summary>
    public class PatchInformation
    {
        public Bundle Bundle { get; set; }
        public string[] Md5sum { get; set; } = new string[0];
        public string Path { get; set; }
        // Answered trimmed: Mono's JSON serializer throws on DateTime.MinValue/MaxValue outside UTC.
        private DateTime _patchDateTime, _downloadDateTime;

        public DateTime PatchDateTime { get => _patchDateTime.TrimMinMax(); set => _patchDateTime = value; }
        public DateTime DownloadDateTime { get => _downloadDateTime.TrimMinMax(); set => _downloadDateTime = value; }
        public bool NoDownload { get; set; }
        public bool NoPatchOrUpdate { get; set; }
        public bool ExplicitTriggered { get; set; }
        public Guid Guid { get; set; }
    }
}
