// Stand-in for the maker's shared framework (SolneDor.BusinessLogic): the installation the program
// belongs to and the log line describing it.
using System.Reflection;
using SolneDor.Base;

namespace SolneDor.BusinessLogic
{
	public class InstallationManager
	{
		private static readonly InstallationManager _instance = new InstallationManager();

		public static InstallationManager GetInstance() => _instance;

		public string InstallationDirectory => EnvironmentUtils.GetInstallationDirectory();

		public string ConfigurationDirectory => EnvironmentUtils.GetConfigurationDirectory();

		public string Version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
	}

	public class SystemLogger
	{
		private readonly ILogger _log = LoggerFactory.GetLogger(typeof(SystemLogger));
		private readonly InstallationManager _installationManager;

		public SystemLogger(InstallationManager installationManager) => _installationManager = installationManager;

		public void LogInstallationInformation()
		{
			_log.Info(nameof(LogInstallationInformation), $"Installation: {_installationManager.InstallationDirectory}, configuration: {_installationManager.ConfigurationDirectory}, version: {_installationManager.Version}");
		}
	}
}
