/*
 * Answers bundle queries by scanning the injected managers in array order and asking each for its
 * installed bundle information, where null means not installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Manager;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.Base.Factories
{
    /// <summary>
    /// Looks bundles up among the bundle managers it is given, in their order.
    /// </summary>
    public class BundleManagerFactory : IBundleManagerFactory
    {
        private readonly IBundleManager[] _bundleManagers;

        public BundleManagerFactory(IBundleManager[] bundleManagers)
        {
            _bundleManagers = bundleManagers ?? throw new ArgumentNullException(nameof(bundleManagers));
        }

        public BundleInformation GetInstalledMainBundleInformation()
        {
            // A main-bundle manager whose bundle gives null is passed over, and the next main
            // manager in array order is tried.
            return _bundleManagers.Where(m => m.IsMainBundle).Select(m => m.GetInstalledBundleInformation()).FirstOrDefault(b => b != null);
        }

        public List<BundleInformation> GetInstalledBundleInformationList(bool onlyValid)
        {
            // Null entries are always dropped; onlyValid also drops entries whose Version is null,
            // empty or whitespace.
            return _bundleManagers.Select(m => m.GetInstalledBundleInformation())
                .Where(b => b != null && (!onlyValid || !string.IsNullOrWhiteSpace(b.Version)))
                .ToList();
        }

        public IBundleManager GetBundleManager(BundleInformation bundleInformation)
        {
            // Ignores installation state, so a manager is returned even for a bundle that is not
            // installed.
            return GetBundleManager(bundleInformation.Bundle, false);
        }

        public IBundleManager GetBundleManager(Bundle bundle, bool installedOnly)
        {
            // The first matching manager wins. Because && short-circuits,
            // GetInstalledBundleInformation runs only for managers of the requested bundle.
            return _bundleManagers.FirstOrDefault(m => m.Bundle == bundle && (!installedOnly || m.GetInstalledBundleInformation() != null));
        }
    }
}
