using System;
using System.IO;
using System.Threading;
using Lanratra.AutoUpdate.Base.Manager;
using Lanratra.AutoUpdate.UpdateServer.Environment;
using Lanratra.AutoUpdate.UpdateServer.Helper;
using Microsoft.Win32;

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

		/// <summary>
		/// A path in the repository the tests run from, e.g. ("stubs", "vsftpd", "start.sh").
		/// </summary>
		public static string RepositoryPath(params string[] parts)
		{
			var repository = AppContext.BaseDirectory;
			while (!Directory.Exists(Path.Combine(repository, "stubs")))
				repository = Path.GetDirectoryName(repository.TrimEnd('/')) ?? throw new DirectoryNotFoundException("stubs");
			return Path.Combine(repository, Path.Combine(parts));
		}

		/// <summary>
		/// An installed VMS 7.3.1: one registered already is used as it is, else one is registered until Dispose.
		/// </summary>
		public static IDisposable RegisterVms()
		{
			const string VMS_KEY = BaseBundleManager.REGISTRY_KEY + @"\VMS";
			using (var key = Registry.LocalMachine.OpenSubKey(VMS_KEY))
			{
				if (key != null)
					return new Disposable(() => { });
			}
			using (var key = Registry.LocalMachine.CreateSubKey(VMS_KEY))
				key.SetValue("Version", "7.3.1");
			return new Disposable(() => Registry.LocalMachine.DeleteSubKeyTree(VMS_KEY, false));
		}
	}

	/// <summary>
	/// The caller's address a SessionHelper keys its sessions by: the one set, else one per thread.
	/// </summary>
	internal class Caller : IRemoteEndpointReader
	{
		public string Address;
		public string GetIpAddress() => Address ?? "thread-" + Thread.CurrentThread.ManagedThreadId;
	}

	internal class Disposable : IDisposable
	{
		private readonly Action _dispose;
		public Disposable(Action dispose) => _dispose = dispose;
		public void Dispose() => _dispose();
	}
}
