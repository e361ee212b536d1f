using System;
using System.Collections.Generic;
using Lanratra.AutoUpdate.Base.Extensions;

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
        // Answered trimmed: Mono's JSON serializer throws on DateTime.MinValue/MaxValue outside UTC.
        private DateTime _patchTime, _updateTime, _downloadTime;

        public DateTime PatchTime { get => _patchTime.TrimMinMax(); set => _patchTime = value; }
        public DateTime UpdateTime { get => _updateTime.TrimMinMax(); set => _updateTime = value; }
        public DateTime DownloadTime { get => _downloadTime.TrimMinMax(); set => _downloadTime = value; }
        public int UpdateAndPatchDelayMinutes { get; set; }
        public bool NoDownload { get; set; }
        public bool NoUpdateOrPatch { get; set; }
        public bool ExplicitTriggered { get; set; }
        public Guid Guid { get; set; }
    }
}
