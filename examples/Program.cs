using System;

namespace Examples
{
	/// <summary>
	/// Runs one library's example, named by the first argument: safezone, analytics or export.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			switch (args.Length > 0 ? args[0] : "")
			{
				case "safezone": SafeZoneExample.Run(); return 0;
				case "analytics": AnalyticsExample.Run(); return 0;
				case "export": ExportExample.Run(); return 0;
				default:
					Console.WriteLine("usage: mono Examples.exe safezone|analytics|export");
					return 1;
			}
		}
	}
}
