/*
 * Runs the update server inline when a debugger is attached, pausing for a key after shutdown, and
 * otherwise hands it to the Windows service runtime.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;

namespace Lanratra.AutoUpdate.UpdateServer
{
	public class Program
	{
		public static void Main()
		{
			if (Debugger.IsAttached)
			{
				var srv = new UpdateServer();
				srv.Start(new System.Threading.CancellationToken()).GetAwaiter().GetResult();
				srv.Dispose();
				Console.WriteLine("Press Key to continue");
				Console.ReadKey();
			}
			else
			{
				ServiceBase.Run(new Base.WindowsService.WindowsServiceWrapper(new UpdateServer()));
			}
		}
	}
}
