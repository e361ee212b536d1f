/*
 * Sets up the shared bundle manager base for the BVI bundle, passing false where the VMS and
 * Ocularis managers pass true.
 */
using System.IO.Abstractions;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Environment;

namespace Lanratra.AutoUpdate.Base.Manager
{
    public class BviBundleManager : BaseBundleManager
    {
        public BviBundleManager(IFileSystem fileSystem, IEnvironment environment) : base(fileSystem, environment, Bundle.BVI, false)
        {
        }
    }
}
