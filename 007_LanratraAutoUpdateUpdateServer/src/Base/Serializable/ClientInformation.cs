using System;
using System.Collections.Generic;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Extensions;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    /// <summary>
    /// What an update agent reports about its machine; ServiceContract is the end of its service
    /// contract (SMA), if any.
    /// </summary>
    public class ClientInformation
    {
        public string IPAdress { get; set; }
        // Answered trimmed: Mono's JSON serializer throws on DateTime.MinValue/MaxValue outside UTC.
        private DateTime _lastSeen;

        public DateTime LastSeen { get => _lastSeen.TrimMinMax(); set => _lastSeen = value; }
        public CurrentClientState CurrentStateOfClient { get; set; }
        public DateTime? ServiceContract { get; set; }
        public List<BundleInformation> InstalledBundles { get; set; } = new List<BundleInformation>();
        public List<FeatureInformation> InstalledFeatures { get; set; } = new List<FeatureInformation>();
    }
}
