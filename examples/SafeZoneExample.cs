using System;
using System.Collections.Generic;
using System.IO;
using SYLANIX.SafeZoneSdk;

namespace Examples
{
	/// <summary>
	/// Launches the setup tool (the stand-in built next to this program) for two servers, then once with a too short key.
	/// </summary>
	public static class SafeZoneExample
	{
		public static void Run()
		{
			var servers = new List<SafeZoneServer> { new SafeZoneServer("127.0.0.1", 8080), new SafeZoneServer("safezone.local", 8443) };
			var logPath = new DirectoryInfo(Path.GetTempPath());
			var setup = new SafeZoneSetup { SetupToolFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SafeZoneSetupTool.exe") };

			bool started = setup.Start(servers, logPath, "0123456789abcdef0123456789abcdef", true);
			Console.WriteLine($"Start: {started}, exit code {setup.ProcessExitCode}, message \"{setup.LastErrorMessage}\"");
			Console.WriteLine($"Tool log: {Path.Combine(logPath.FullName, "SafeZoneSetup.log")}");

			started = setup.Start(servers, logPath, "too short", true);
			Console.WriteLine($"Start with a short key: {started}, message \"{setup.LastErrorMessage}\"");
		}
	}
}
