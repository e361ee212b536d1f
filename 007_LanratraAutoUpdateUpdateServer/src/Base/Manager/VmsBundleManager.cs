/*
 * Sets up the shared bundle manager base for the VMS bundle, passing true as the last flag like
 * the Ocularis manager.
 */
using System.IO.Abstractions;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Environment;

namespace Lanratra.AutoUpdate.Base.Manager
{
    public class VmsBundleManager : BaseBundleManager
    {
        public VmsBundleManager(IFileSystem fileSystem, IEnvironment environment) : base(fileSystem, environment, Bundle.VMS, true)
        {
        }
    }
}
