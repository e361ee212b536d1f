using System.Collections.Generic;
using System.Linq;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.Base.Helper
{
    /// <summary>
    /// The distinct bundles the clients have installed, one per bundle, or one per bundle and
    /// version unless ignoreVersion. A client that reports no bundles (an old agent) counts as
    /// having the main bundle.
    /// </summary>
    public class BundleGroupingHelper
    {
        private readonly BundleInformation _mainBundleInformation;
        private readonly List<ClientInformation> _clientInformations;
        private readonly bool _ignoreVersion;

        public BundleGroupingHelper(BundleInformation mainBundleInformation, List<ClientInformation> clientInformations, bool ignoreVersion)
        {
            _mainBundleInformation = mainBundleInformation;
            _clientInformations = clientInformations;
            _ignoreVersion = ignoreVersion;
        }

        public List<BundleInformation> GetGroupedBundles()
        {
            return _clientInformations
                .SelectMany(c => c.InstalledBundles != null && c.InstalledBundles.Any() ? c.InstalledBundles : new List<BundleInformation> { _mainBundleInformation })
                .Where(b => b != null)
                .GroupBy(b => _ignoreVersion ? b.Bundle.ToString() : $"{b.Bundle} {b.Version}")
                .Select(g => g.First())
                .ToList();
        }
    }
}
