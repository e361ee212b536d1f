using System;
using Lanratra.AutoUpdate.Base.Enums;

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
        public DateTime PatchDateTime { get; set; }
        public DateTime DownloadDateTime { get; set; }
        public bool NoDownload { get; set; }
        public bool NoPatchOrUpdate { get; set; }
        public bool ExplicitTriggered { get; set; }
        public Guid Guid { get; set; }
    }
}
