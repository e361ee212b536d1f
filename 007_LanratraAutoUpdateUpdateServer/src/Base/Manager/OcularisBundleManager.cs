/*
 * Sets up the shared bundle manager base for the Ocularis bundle and passes true as its last flag,
 * as the VMS manager does.
 */
using System.IO.Abstractions;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Environment;

namespace Lanratra.AutoUpdate.Base.Manager
{
    public class OcularisBundleManager : BaseBundleManager
    {
        public OcularisBundleManager(IFileSystem fileSystem, IEnvironment environment) : base(fileSystem, environment, Bundle.Ocularis, true)
        {
        }
    }
}
