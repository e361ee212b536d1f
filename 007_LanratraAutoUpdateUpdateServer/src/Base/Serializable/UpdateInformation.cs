using System;
using Lanratra.AutoUpdate.Base.Enums;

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
        public DateTime UpdateDateTime { get; set; }
        public DateTime DownloadDateTime { get; set; }
        public bool NoDownload { get; set; }
        public bool NoPatchOrUpdate { get; set; }
        public bool ExplicitTriggered { get; set; }
        public Guid Guid { get; set; }
    }
}
