using System.Collections.Generic;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Manager;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.Base.Factories
{
    public interface IBundleManagerFactory
    {
        /// <summary>
        /// The first installed main bundle (VMS, then Ocularis); null when none is installed.
        /// </summary>
        BundleInformation GetInstalledMainBundleInformation();
        /// <summary>
        /// With onlyValid, bundles registered without a version are left out.
        /// </summary>
        List<BundleInformation> GetInstalledBundleInformationList(bool onlyValid);
        IBundleManager GetBundleManager(BundleInformation bundleInformation);
        /// <summary>
        /// With installedOnly, null for a bundle that is not installed.
        /// </summary>
        IBundleManager GetBundleManager(Bundle bundle, bool installedOnly);
    }
}
