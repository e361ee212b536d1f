using System;
using System.Collections.Generic;
using Lanratra.AutoUpdate.Base.Enums;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    /// <summary>
    /// What an update agent reports about its machine; ServiceContract is the end of its service
    /// contract (SMA), if any.
    /// </summary>
    public class ClientInformation
    {
        public string IPAdress { get; set; }
        public DateTime LastSeen { get; set; }
        public CurrentClientState CurrentStateOfClient { get; set; }
        public DateTime? ServiceContract { get; set; }
        public List<BundleInformation> InstalledBundles { get; set; } = new List<BundleInformation>();
        public List<FeatureInformation> InstalledFeatures { get; set; } = new List<FeatureInformation>();
    }
}
