using System;
using System.Collections.Generic;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    /// <summary>
    /// A group of clients sharing one rollout schedule; each client's download is delayed by its
    /// position times UpdateAndPatchDelayMinutes.
    /// </summary>
    public class GroupInformation
    {
        public string GroupName { get; set; }
        public List<ClientInformation> ClientInformations { get; set; } = new List<ClientInformation>();
        public bool Restart { get; set; }
        public DateTime PatchTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public DateTime DownloadTime { get; set; }
        public int UpdateAndPatchDelayMinutes { get; set; }
        public bool NoDownload { get; set; }
        public bool NoUpdateOrPatch { get; set; }
        public bool ExplicitTriggered { get; set; }
        public Guid Guid { get; set; }
    }
}
