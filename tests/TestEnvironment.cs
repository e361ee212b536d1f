using System.IO;
using Lanratra.AutoUpdate.UpdateServer.Environment;

namespace Lanratra.Tests
{
	/// <summary>
	/// The update server's directories in a temporary folder; the configuration lies in the folder itself unless given.
	/// </summary>
	internal class TestEnvironment : IUpdateServerEnvironment
	{
		public TestEnvironment(string dir, string configurationDirectory = null)
		{
			InstallationDirectory = dir;
			ConfigurationDirectory = configurationDirectory ?? dir;
			PatchDirectory = Path.Combine(dir, "Patches");
			UpdateDirectory = Path.Combine(dir, "Updates");
		}

		public void InitDirectories() { }
		public string CertificateFile => null;
		public string ConfigurationDirectory { get; }
		public string InstallationDirectory { get; }
		public string UpdateServerVersion => "1.0.0";
		public string PatchDirectory { get; }
		public string UpdateDirectory { get; }
	}
}
