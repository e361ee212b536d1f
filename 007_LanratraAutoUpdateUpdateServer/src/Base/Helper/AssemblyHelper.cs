using System.Reflection;

namespace Lanratra.AutoUpdate.Base.Helper
{
    public class AssemblyHelper
    {
        /// <summary>
        /// Major.Minor.Build, followed by _Revision (two digits) when the revision is not 0: 7.3.1.2 gives "7.3.1_02".
        /// </summary>
        public string GetAssemblyVersionWithUnderscore(Assembly assembly)
        {
            var version = assembly.GetName().Version;
            var result = $"{version.Major}.{version.Minor}.{version.Build}";
            return version.Revision > 0 ? $"{result}_{version.Revision:00}" : result;
        }
    }
}
