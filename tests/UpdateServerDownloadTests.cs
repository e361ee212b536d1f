using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Factories;
using Lanratra.AutoUpdate.Base.Manager;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.UpdateServer.Environment;
using Lanratra.AutoUpdate.UpdateServer.Helper;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using Lanratra.AutoUpdate.UpdateServer.Services;
using Xunit;

namespace Lanratra.Tests
{
	/// <summary>
	/// The update server's download of patches and updates from the vendor's FTP server: the job against vsftpd (the
	/// stand-in in stubs/vsftpd), the rules against a scripted FTP server that can list or size what no folder holds.
	/// </summary>
	[Collection("UpdateServer")]
	public class UpdateServerDownloadTests : IDisposable
	{
		private const string PATCH = "VMS_7.3.1_Patch1.zip";
		/// <summary>
		/// Each test instance gets its own folder, so downloads and data files are never shared
		/// between tests.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "download-" + Guid.NewGuid().ToString("N"));
		private readonly System.IO.Abstractions.FileSystem _fileSystem = new System.IO.Abstractions.FileSystem();
		private readonly TestEnvironment _environment;
		private readonly DataAccessManager _data;
		private readonly List<IDisposable> _disposables = new List<IDisposable>();

		public UpdateServerDownloadTests()
		{
			_environment = new TestEnvironment(_dir);
			_data = new DataAccessManager(_fileSystem, _environment);
			// The folder is empty, so ReadAll finds no files and every DAO starts from its
			// defaults.
			_data.ReadAll();
			_disposables.Add(_data.GroupListInformationDAO);
		}

		public void Dispose()
		{
			_disposables.ForEach(d => d.Dispose());
			if (Directory.Exists(_dir))
				Directory.Delete(_dir, true);
		}

		/// <summary>
		/// An old agent reports no bundles: the server counts it as having the installed main bundle.
		/// </summary>
		private void RegisterClient(DateTime? serviceContract, bool oldAgent = false) => _data.GroupListInformationDAO.GetGroup(new ClientInformation
		{
			IPAdress = "10.0.0.5",
			ServiceContract = serviceContract,
			InstalledBundles = oldAgent ? new List<BundleInformation>() : new List<BundleInformation> { new BundleInformation { Bundle = Bundle.VMS, Description = "VMS", Version = "7.3.1" } }
		}, out _);

		/// <summary>
		/// The scheduler as UpdateServer.Start builds it, against the FTP server at address.
		/// </summary>
		private DownloadSchedulerService NewScheduler(Uri address)
		{
			_data.ServerConfigurationDAO.DataObject.DownloadServerAddress = address.AbsoluteUri;
			return new DownloadSchedulerService(_fileSystem, _environment, _data,
				new UploadManagerService(_fileSystem, _data, new SessionHelper(new RemoteEndpointReader())),
				new BundleManagerFactory(new IBundleManager[] { new VmsBundleManager(_fileSystem, _environment) }));
		}

		private static void WaitFor(Func<bool> condition)
		{
			// The wait polls for at most 200 × 50 ms, about ten seconds; the last assert turns a
			// timeout into a failure.
			for (var i = 0; i < 200 && !condition(); i++)
				Thread.Sleep(50);
			Assert.True(condition());
		}

		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// stubs/vsftpd/start.sh serving folder on a free port of 127.0.0.1; the process is killed on Dispose.
		/// </summary>
		private Uri StartVsftpd(string folder)
		{
			var port = FreePort();
			var vsftpd = Process.Start(new ProcessStartInfo("bash", $"\"{TestEnvironment.RepositoryPath("stubs", "vsftpd", "start.sh")}\" \"{folder}\" {port}") { UseShellExecute = false });
			// Inserted first so the FTP server is killed before the other disposables run.
			_disposables.Insert(0, new Disposable(() => { if (!vsftpd.HasExited) vsftpd.Kill(); vsftpd.WaitForExit(); }));

			WaitFor(() =>
			{
				// A refused connection ends the wait only if the process has exited, and the next
				// assert then fails.
				try { using (new TcpClient("127.0.0.1", port)) return true; }
				catch (SocketException) { return vsftpd.HasExited; }
			});
			Assert.False(vsftpd.HasExited);
			return new Uri($"ftp://127.0.0.1:{port}");
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ScheduledCheckFindsAndDownloadsNewPatchIntoBundleDirectory(bool oldAgent)
		{
			var remote = Directory.CreateDirectory(Path.Combine(_dir, "ftp", "patches", "7.3.1")).FullName;
			var content = Encoding.ASCII.GetBytes("patch bytes");
			File.WriteAllBytes(Path.Combine(remote, PATCH), content);
			var scheduler = NewScheduler(StartVsftpd(Path.Combine(_dir, "ftp")));
			_disposables.Add(TestEnvironment.RegisterVms());
			RegisterClient(DateTime.Now.AddYears(1), oldAgent);

			Assert.True(scheduler.CheckForPatchesOnline());
			Assert.True(scheduler.CheckAndDownloadPatches());
			// The download runs in the background, and the flag is set only once it has finished.
			WaitFor(() => _data.ServerConfigurationDAO.DataObject.OnlinePatchesAvailable);

			Assert.Equal(content, File.ReadAllBytes(Path.Combine(_environment.PatchDirectory, "VMS", PATCH)));
			Assert.True(scheduler.WriteUpdateAndPatchListInformation());
			// Once the lists are written, the downloaded patch is no longer counted as new online.
			Assert.False(scheduler.CheckForPatchesOnline());
		}

		[Fact]
		public void SchedulerRefusesPatchChecksWhileDownloadingOrWithoutClientsOrServiceContract()
		{
			var ftp = new ScriptedFtp { Lists = { ["patches"] = new string[0], ["updates"] = new string[0] } };
			_disposables.Insert(0, ftp);
			var scheduler = NewScheduler(ftp.Address);

			// With no client registered, neither check runs.
			Assert.False(scheduler.CheckAndDownloadPatches());
			Assert.False(scheduler.CheckAndDownloadUpdates());

			RegisterClient(DateTime.Now.AddDays(-1));
			// An expired service contract blocks patches but not updates.
			Assert.False(scheduler.CheckAndDownloadPatches());
			Assert.True(scheduler.CheckAndDownloadUpdates());

			RegisterClient(DateTime.Now.AddDays(1));
			Assert.True(scheduler.CheckAndDownloadPatches());

			// Either in-progress flag refuses its check, and the patch flag also refuses the
			// online check.
			_data.GroupListInformationDAO.PatchDownloadInProgress = _data.GroupListInformationDAO.UpdateDownloadInProgress = true;
			Assert.False(scheduler.CheckAndDownloadPatches());
			Assert.False(scheduler.CheckAndDownloadUpdates());
			Assert.False(scheduler.CheckForPatchesOnline());
		}

		[Fact]
		public void ScheduledCheckRefusedForWantOfAServiceContractWaitsForTheNextDay()
		{
			var ftp = new ScriptedFtp { Lists = { ["patches"] = new string[0], ["updates"] = new string[0] } };
			_disposables.Insert(0, ftp);
			var scheduler = NewScheduler(ftp.Address);
			_data.ServerConfigurationDAO.DataObject.TimeDownloadFromInternet = 0;
			RegisterClient(DateTime.Now.AddDays(-1));

			using (var stop = new CancellationTokenSource())
			{
				var run = scheduler.RunService(stop.Token);
				WaitFor(() => _data.GroupListInformationDAO.LastSuccessfulConnection != default(DateTime));
				var checkedAt = _data.GroupListInformationDAO.LastSuccessfulConnection;
				// The loop polls every five seconds; a check due again would connect again.
				Thread.Sleep(6000);
				// An unchanged timestamp shows the refused check was not run again within the same
				// day.
				Assert.Equal(checkedAt, _data.GroupListInformationDAO.LastSuccessfulConnection);
				stop.Cancel();
				run.Wait();
			}
		}

		private DownloadManager NewPatchManager(ScriptedFtp ftp, params string[] listing)
		{
			// The "patches" listing names the version folder, and that folder's listing is what
			// the test supplies.
			ftp.Lists["patches"] = new[] { "patches/7.3.1" };
			ftp.Lists["patches/7.3.1"] = listing;
			_disposables.Insert(0, ftp);
			return new DownloadManager(_fileSystem, _data, new DownloadManagerConfiguration(
				new BundleInformation { Bundle = Bundle.VMS, Description = "VMS", Version = "7.3.1" }, ftp.Address, new NetworkCredential("anonymous", ""), false,
				DownloadManagerConfiguration.PATCHES_REMOTE_DIRECTORY, Directory.CreateDirectory(Path.Combine(_dir, "download")).FullName,
				new List<string> { "7.3.1" }, new List<string> { "VMS" }));
		}

		[Fact]
		public void ListedNameOutsideDownloadDirectoryIsIgnored()
		{
			// A listed name that climbs out with ".." is neither new nor counted as an error.
			var manager = NewPatchManager(new ScriptedFtp(), "7.3.1/../VMS_7.3.1_Patch9.zip");

			Assert.False(manager.CheckForNewFiles());
			Assert.False(manager.ErrorOccur);
		}

		[Fact]
		public void LocalFileOfSameSizeInPatchListIsNotNew()
		{
			var ftp = new ScriptedFtp { Sizes = { ["patches/7.3.1/" + PATCH] = 5 } };
			var manager = NewPatchManager(ftp, "7.3.1/" + PATCH);
			File.WriteAllBytes(Path.Combine(_dir, "download", PATCH), new byte[5]);

			// A local file of the same size is still new while no patch list entry names it.
			Assert.True(manager.CheckForNewFiles());

			// Md5sum entries hold a checksum, two spaces, then the file name, and the name is what
			// is matched here.
			_data.PatchListInformationDAO.DataObject.PatchList.Add(new PatchInformation { Bundle = Bundle.VMS, Md5sum = new[] { "0123  " + PATCH } });
			Assert.False(manager.CheckForNewFiles());

			ftp.Sizes["patches/7.3.1/" + PATCH] = 6;
			// A change in the remote size makes the file new again.
			Assert.True(manager.CheckForNewFiles());
		}

		[Fact]
		public void DownloadWithSizeMismatchIsCorruptAndDeleted()
		{
			// The server reports 5 bytes but sends only 3.
			var ftp = new ScriptedFtp { Sizes = { ["patches/7.3.1/" + PATCH] = 5 }, Files = { ["patches/7.3.1/" + PATCH] = new byte[3] } };
			var manager = NewPatchManager(ftp, "7.3.1/" + PATCH);
			List<System.IO.Abstractions.IFileInfo> downloaded = null;
			manager.DownloadFinishedCallback = files => downloaded = files;

			manager.StartDownloadTask();

			WaitFor(() => downloaded != null);
			// The short file is left out of the finished list but stays on disk until
			// DeleteCorruptFiles removes it.
			Assert.Empty(downloaded);
			var local = Path.Combine(_dir, "download", PATCH);
			Assert.True(File.Exists(local));
			manager.DeleteCorruptFiles();
			Assert.False(File.Exists(local));
		}

		[Fact]
		public void EachDownloadPassHandsOnItsOwnFiles()
		{
			var ftp = new ScriptedFtp { Sizes = { ["patches/7.3.1/" + PATCH] = 3 }, Files = { ["patches/7.3.1/" + PATCH] = new byte[3] } };
			var manager = NewPatchManager(ftp, "7.3.1/" + PATCH);
			List<System.IO.Abstractions.IFileInfo> downloaded = null;
			manager.DownloadFinishedCallback = files => downloaded = files.ToList();
			void Pass()
			{
				downloaded = null;
				manager.StartDownloadTask();
				WaitFor(() => downloaded != null);
			}

			Pass();
			Pass();
			// After two passes the list still holds one file, so a pass does not carry over files
			// from earlier passes.
			Assert.Single(downloaded);
		}

		/// <summary>
		/// An FTP server on 127.0.0.1 answering FtpWebRequest's commands (NLST after CWD, SIZE and RETR with the whole path,
		/// passive mode) from the listings, sizes and contents a test gives it.
		/// </summary>
		private sealed class ScriptedFtp : IDisposable
		{
			private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

			public ScriptedFtp()
			{
				_listener.Start();
				Task.Run(() =>
				{
					try
					{
						// The loop ends when Dispose stops the listener and AcceptTcpClient throws
						// a SocketException.
						while (true)
						{
							var client = _listener.AcceptTcpClient();
							Task.Run(() => Serve(client));
						}
					}
					catch (SocketException) { }
				});
			}

			public Dictionary<string, string[]> Lists { get; } = new Dictionary<string, string[]>();
			public Dictionary<string, long> Sizes { get; } = new Dictionary<string, long>();
			public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
			public Uri Address => new Uri($"ftp://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}");

			private void Serve(TcpClient client)
			{
				using (client)
				using (var reader = new StreamReader(client.GetStream()))
				using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
				{
					TcpListener data = null;
					var directory = "";
					writer.WriteLine("220 ready");
					for (string line; (line = reader.ReadLine()) != null;)
					{
						// The argument is everything after the first space, so a path containing
						// spaces stays whole.
						var argument = line.Contains(" ") ? line.Substring(line.IndexOf(' ') + 1) : "";
						switch (line.Split(' ')[0])
						{
							case "USER": writer.WriteLine("230 logged in"); break;
							case "PWD": writer.WriteLine("257 \"/\""); break;
							case "CWD": directory = argument + "/"; writer.WriteLine("250 ok"); break;
							// A path with no scripted size answers 550, which the client treats as
							// a failed SIZE.
							case "SIZE": writer.WriteLine(Sizes.TryGetValue(argument, out var size) ? "213 " + size : "550 no file"); break;
							case "PASV":
								data = new TcpListener(IPAddress.Loopback, 0);
								data.Start();
								var port = ((IPEndPoint)data.LocalEndpoint).Port;
								// The data port is sent as high and low byte: port 50000 gives
								// 195,80 (195 × 256 + 80).
								writer.WriteLine($"227 passive (127,0,0,1,{port / 256},{port % 256})");
								break;
							// A listing key the test did not script throws, which ends this
							// session's task.
							case "NLST": Send(writer, data, Encoding.ASCII.GetBytes(string.Concat(Lists[directory + argument].Select(l => l + "\r\n")))); break;
							case "RETR": Send(writer, data, Files[argument]); break;
							case "QUIT": writer.WriteLine("221 bye"); return;
							// Any other command, such as TYPE, gets a generic 200.
							default: writer.WriteLine("200 ok"); break;
						}
					}
				}
			}

			private static void Send(StreamWriter writer, TcpListener data, byte[] bytes)
			{
				// The 150 goes out before the data connection is accepted, and the 226 only after
				// it closes.
				writer.WriteLine("150 sending");
				using (var connection = data.AcceptTcpClient())
					connection.GetStream().Write(bytes, 0, bytes.Length);
				// The data listener is stopped after each transfer, so every transfer needs its
				// own PASV.
				data.Stop();
				writer.WriteLine("226 sent");
			}

			public void Dispose() => _listener.Stop();
		}
	}
}
