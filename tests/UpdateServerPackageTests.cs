/*
 * Checks how patch and update packages are imported, published and served, over real files in a
 * temporary folder. PatchManager and UpdateManager move incoming packages into bundle folders and
 * list them with md5 lines. DataAccessManager stores those lists and reads them back, and
 * UploadManagerService serves the files they name. The constructor builds a fresh folder,
 * environment and bundle managers for each test, and Dispose removes them. NewData reads the
 * stored lists anew, which is how a test sees what an earlier step wrote.
 */
#pragma warning disable CS0612 // the old agents' GetFile64 and CheckFile64 are obsolete
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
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
	/// Patch and update packages: imported from the old location, published by the managers and served by UploadManagerService,
	/// over real files in a temporary folder and the installed VMS bundle in the registry.
	/// </summary>
	[Collection("UpdateServer")]
	public class UpdateServerPackageTests : IDisposable
	{
		// md5 of "abc" and of no bytes
		private const string MD5_ABC = "900150983cd24fb0d6963f7d28e17f72";
		private const string MD5_EMPTY = "d41d8cd98f00b204e9800998ecf8427e";

		/// <summary>
		/// Unique per test, since xUnit creates a new instance of the class for every test.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "pkg-" + Guid.NewGuid().ToString("N"));
		private readonly System.IO.Abstractions.FileSystem _fileSystem = new System.IO.Abstractions.FileSystem();
		private readonly TestEnvironment _environment;
		private readonly BundleManagerFactory _bundles;
		/// <summary>
		/// Registered during field initialisation, before the constructor body runs, and undone in
		/// Dispose.
		/// </summary>
		private readonly IDisposable _vms = TestEnvironment.RegisterVms();

		public UpdateServerPackageTests()
		{
			_environment = new TestEnvironment(_dir, Path.Combine(_dir, "config"));
			Directory.CreateDirectory(_environment.ConfigurationDirectory);
			Directory.CreateDirectory(_environment.PatchDirectory);
			Directory.CreateDirectory(_environment.UpdateDirectory);
			_bundles = new BundleManagerFactory(new IBundleManager[]
			{
				new BviBundleManager(_fileSystem, _environment),
				new VmsBundleManager(_fileSystem, _environment),
				new OcularisBundleManager(_fileSystem, _environment)
			});
		}

		public void Dispose()
		{
			_vms.Dispose();
			if (Directory.Exists(_dir))
				Directory.Delete(_dir, true);
		}

		/// <summary>
		/// ReadAll loads every stored list, so a second NewData shows only what earlier steps wrote
		/// to disk.
		/// </summary>
		private DataAccessManager NewData()
		{
			var data = new DataAccessManager(_fileSystem, _environment);
			data.ReadAll();
			return data;
		}

		private UploadManagerService NewUpload(DataAccessManager data) =>
			new UploadManagerService(_fileSystem, data, new SessionHelper(new RemoteEndpointReader()));

		private static string Write(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// namesAndTexts alternates entry name and entry text. For example, ("Setup.exe", "abc",
		/// "ReadMe.txt", "") makes two entries, the second one empty.
		/// </summary>
		private static string Zip(string path, params string[] namesAndTexts)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				for (var i = 0; i < namesAndTexts.Length; i += 2)
				{
					using (var writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open()))
						writer.Write(namesAndTexts[i + 1]);
				}
			}
			return path;
		}

		/// <summary>
		/// Disposing the reader also closes the served stream.
		/// </summary>
		private static string Text(Stream stream)
		{
			using (var reader = new StreamReader(stream, Encoding.UTF8))
				return reader.ReadToEnd();
		}

		private System.IO.Abstractions.IFileInfo Info(string path) => _fileSystem.FileInfo.New(path);

		/// <summary>
		/// Reports VMS 7.3.1 with VMSClient 7.3.1, below the 7.4.0 update imported in the first
		/// test, so that update is offered. A new object is built on each call.
		/// </summary>
		private static ClientInformation VmsClient() => new ClientInformation
		{
			IPAdress = "10.0.0.7",
			InstalledBundles = { new BundleInformation { Bundle = Bundle.VMS, Version = "7.3.1", ProductInformationList = { new ProductInformation { Product = Product.VMSClient, Version = "7.3.1" } } } }
		};

		[Fact]
		public void PatchAndUpdateLeftAtTheOldLocationAreImportedAndServedToAClient()
		{
			// The .md5 beside the patch holds a line in md5sum form: hash, two spaces, file name.
			var patch = Write(Path.Combine(_environment.PatchDirectory, "VMS_7.3.1_Patch1.zip"), "abc");
			Write(patch + ".md5", MD5_ABC + "  VMS_7.3.1_Patch1.zip");
			var update = Zip(Path.Combine(_environment.UpdateDirectory, "VMSClient_7.4.0.zip"), "Setup.exe", "abc", "ReadMe.txt", "");

			// As UpdateServer.Start wires them: the upload service exists before the import and is reloaded by it.
			var data = NewData();
			var upload = NewUpload(data);
			var server = new Lanratra.AutoUpdate.UpdateServer.UpdateServer();
			const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
			// The test sets the private fields that Start would set, then calls the private import
			// methods with its own data and upload objects.
			typeof(Lanratra.AutoUpdate.UpdateServer.UpdateServer).GetField("_fileSystem", PRIVATE).SetValue(server, _fileSystem);
			typeof(Lanratra.AutoUpdate.UpdateServer.UpdateServer).GetField("_updateServerEnvironment", PRIVATE).SetValue(server, _environment);
			foreach (var import in new[] { "ImportPatchesFromOldLocation", "ImportUpdatesFromOldLocation" })
				typeof(Lanratra.AutoUpdate.UpdateServer.UpdateServer).GetMethod(import, PRIVATE).Invoke(server, new object[] { _bundles, data, upload });

			// Importing moves both packages out of the old location.
			Assert.False(File.Exists(patch));
			Assert.False(File.Exists(update));
			Assert.Equal("abc", Text(upload.DownloadPatchFile("VMS_7.3.1_Patch1.zip", "VMS")));
			upload.FinishedFile();
			Assert.Equal("abc", Text(upload.DownloadUpdateFile("Setup.exe", "VMS", "VMSClient")));
			upload.FinishedFile();

			// The lists are written: a client of the next start is offered both.
			var restarted = NewData();
			var client = new UpdateClientService(restarted, _bundles, new SessionHelper(new RemoteEndpointReader()));
			client.SendInformation(VmsClient());
			// The patch entry carries the line from the imported .md5 file.
			Assert.Equal(new[] { MD5_ABC + "  VMS_7.3.1_Patch1.zip" }, client.GetPatches(VmsClient()).PatchList.Single().Md5sum);
			var offered = client.GetUpdates(VmsClient()).UpdateList.Single();
			Assert.True(offered.Available);
			Assert.Equal("7.4.0", offered.Version);
			// md5 lines are made for each unpacked file. Ordering by the text after the
			// 32-character hash and two spaces (index 34) makes the check independent of listing
			// order; for example, the ReadMe line gives "ReadMe.txt".
			Assert.Equal(new[] { MD5_EMPTY + "  ReadMe.txt", MD5_ABC + "  Setup.exe" }, offered.Md5sum.OrderBy(l => l.Substring(34)));
			// GetFile64 finds the file by its name alone, through the reloaded lists.
			Assert.Equal("abc", Text(NewUpload(restarted).GetFile64("Setup.exe")));
		}

		[Fact]
		public void GetFile64AndCheckFile64IgnoreCaseAndUnknownNamesAreRefused()
		{
			Write(Path.Combine(_dir, "p", "VMS_Patch1.zip"), "abc");
			Write(Path.Combine(_dir, "u", "Setup.exe"), "setup");
			var upload = NewUpload(NewData());
			upload.SetPatchListInformation(new PatchListInformation { PatchList = { new PatchInformation { Bundle = Bundle.VMS, Path = Path.Combine(_dir, "p") } } });
			upload.SetUpdateListInformation(new UpdateListInformation { UpdateList = { new UpdateInformation { Bundle = Bundle.VMS, Product = Product.VMSClient, Version = "7.4.0", Path = Path.Combine(_dir, "u") } } });

			// CheckFile64 and GetFile64 search both lists by file name, ignoring case. An unlisted
			// name gives false for the check and an exception for the read.
			Assert.True(upload.CheckFile64("VMS_Patch1.zip"));
			Assert.True(upload.CheckFile64("Setup.exe"));
			Assert.True(upload.CheckFile64("vms_patch1.ZIP"));
			Assert.False(upload.CheckFile64("Other.zip"));
			Assert.Equal("abc", Text(upload.GetFile64("vms_patch1.ZIP")));
			Assert.Equal("setup", Text(upload.GetFile64("SETUP.exe")));
			Assert.ThrowsAny<Exception>(() => upload.GetFile64("Other.zip"));

			// Bundle and product names parse ignoring case; a name that does not parse is looked up as the first bundle (BVI).
			Assert.Equal("abc", Text(upload.DownloadPatchFile("vms_patch1.zip", "vms")));
			// "Nonsense" falls back to BVI, which has no patch folder here, so the lookup throws.
			Assert.ThrowsAny<Exception>(() => upload.DownloadPatchFile("VMS_Patch1.zip", "Nonsense"));
			Assert.Equal("setup", Text(upload.DownloadUpdateFile("setup.exe", "vms", "vmsclient")));
			// VMSServer has no entry, and a patch file cannot be reached through the update list.
			Assert.ThrowsAny<Exception>(() => upload.DownloadUpdateFile("Setup.exe", "VMS", "VMSServer"));
			Assert.ThrowsAny<Exception>(() => upload.DownloadUpdateFile("VMS_Patch1.zip", "VMS", "VMSClient"));
		}

		[Fact]
		public void LoadingKeepsTheHighestUpdateVersionAndDropsEntriesWhoseFolderIsGoneOrEmpty()
		{
			Write(Path.Combine(_dir, "1.10.0", "Setup.exe"), "new");
			Write(Path.Combine(_dir, "1.9.0", "Setup.exe"), "old");
			Write(Path.Combine(_dir, "p", "VMS_Patch1.zip"), "abc");
			Directory.CreateDirectory(Path.Combine(_dir, "empty"));
			UpdateInformation Update(Product product, string version, string folder) =>
				new UpdateInformation { Bundle = Bundle.VMS, Product = product, Version = version, Path = Path.Combine(_dir, folder) };
			var data = NewData();
			var upload = NewUpload(data);

			// Two VMSClient versions and a VMSServer entry whose folder holds no files.
			upload.SetUpdateListInformation(new UpdateListInformation { UpdateList = { Update(Product.VMSClient, "1.10.0", "1.10.0"), Update(Product.VMSClient, "1.9.0", "1.9.0"), Update(Product.VMSServer, "2.0", "empty") } });
			upload.SetPatchListInformation(new PatchListInformation { PatchList =
			{
				new PatchInformation { Bundle = Bundle.VMS, Path = Path.Combine(_dir, "p") },
				new PatchInformation { Bundle = Bundle.Ocularis, Path = Path.Combine(_dir, "gone") }
			} });

			// Read back from disk, only 1.10.0 is left, so versions are compared by number: as
			// plain text, "1.9.0" would sort after "1.10.0". The entry with the empty folder is
			// dropped as well.
			Assert.Equal("1.10.0", NewData().UpdateListInformationDAO.DataObject.UpdateList.Single().Version);
			Assert.Equal("new", Text(upload.DownloadUpdateFile("Setup.exe", "VMS", "VMSClient")));
			// The Ocularis patch, whose folder does not exist, is dropped.
			Assert.Equal(Bundle.VMS, NewData().PatchListInformationDAO.DataObject.PatchList.Single().Bundle);

			// Lists without them: the update and the patch are no longer served.
			upload.SetUpdateListInformation(new UpdateListInformation());
			upload.SetPatchListInformation(new PatchListInformation());
			Assert.ThrowsAny<Exception>(() => upload.DownloadUpdateFile("Setup.exe", "VMS", "VMSClient"));
			Assert.ThrowsAny<Exception>(() => upload.DownloadPatchFile("VMS_Patch1.zip", "VMS"));
		}

		[Fact]
		public void FileGoneAfterLoadingIsRefusedWithoutTakingADownloadSlot()
		{
			var patch = Write(Path.Combine(_dir, "p", "VMS_Patch1.zip"), "abc");
			var update = Write(Path.Combine(_dir, "u", "Setup.exe"), "setup");
			var caller = new Caller();
			var sessions = new SessionHelper(caller);
			var upload = new UploadManagerService(_fileSystem, NewData(), sessions);
			upload.SetPatchListInformation(new PatchListInformation { PatchList = { new PatchInformation { Bundle = Bundle.VMS, Path = Path.Combine(_dir, "p") } } });
			upload.SetUpdateListInformation(new UpdateListInformation { UpdateList = { new UpdateInformation { Bundle = Bundle.VMS, Product = Product.VMSClient, Version = "7.4.0", Path = Path.Combine(_dir, "u") } } });
			File.Delete(patch);
			File.Delete(update);

			foreach (var download in new Action[] { () => upload.DownloadPatchFile("VMS_Patch1.zip", "VMS"), () => upload.DownloadUpdateFile("Setup.exe", "VMS", "VMSClient") })
			{
				for (var i = 0; i < 50; i++)
				{
					caller.Address = "10.0.0." + i;
					Assert.ThrowsAny<Exception>(download);
				}
				caller.Address = "10.0.1.1";
				Assert.True(sessions.IsDownloadSlotAvailable());
			}
		}

		[Fact]
		public void UpdateEntryIsTheUnpackedFolderWithProductVersionAndChecksumsAndReplacesTheOlderOne()
		{
			var manager = new UpdateManager(_fileSystem, _bundles);
			var list = new UpdateListInformation();
			var bundleFolder = Path.Combine(_environment.UpdateDirectory, "VMS");

			// Product VMSClient and version 7.4.0 come from the file name, and the bundle is
			// resolved through the factory.
			manager.AddUpdateInformation(list, Info(Zip(Path.Combine(_dir, "in", "VMSClient_7.4.0.zip"), "Setup.exe", "abc")));
			// A 7.5.0 package for the same product replaces the 7.4.0 entry instead of adding a
			// second one.
			manager.AddUpdateInformation(list, Info(Zip(Path.Combine(_dir, "in", "VMSClient_7.5.0.zip"), "Setup.exe", "", "ReadMe.txt", "abc")));

			var entry = list.UpdateList.Single();
			Assert.Equal((Bundle.VMS, Product.VMSClient, "7.5.0"), (entry.Bundle, entry.Product, entry.Version));
			// Unpacked into the VMS bundle folder, under the zip's name without its extension.
			Assert.Equal(Path.Combine(bundleFolder, "VMSClient_7.5.0"), entry.Path);
			// The hashes come from the 7.5.0 content: Setup.exe is empty and ReadMe.txt holds
			// "abc".
			Assert.Equal(new[] { MD5_ABC + "  ReadMe.txt", MD5_EMPTY + "  Setup.exe" }, entry.Md5sum.OrderBy(l => l.Substring(34)));
			// The .zip stays beside its folder, where the download manager compares it with the vendor's.
			Assert.True(File.Exists(entry.Path + ".zip"));

			// A name that gives no product or no version is refused and lists nothing.
			Assert.ThrowsAny<Exception>(() => manager.AddUpdateInformation(list, Info(Zip(Path.Combine(_dir, "in", "VMS_7.6.0.zip"), "Setup.exe", "x"))));
			Assert.ThrowsAny<Exception>(() => manager.AddUpdateInformation(list, Info(Zip(Path.Combine(_dir, "in", "VMSServer.zip"), "Setup.exe", "x"))));
			// The refused calls leave the existing entry as it was and leave no copy of the
			// refused zip in the bundle folder.
			Assert.Equal("7.5.0", list.UpdateList.Single().Version);
			Assert.False(File.Exists(Path.Combine(bundleFolder, "VMSServer.zip")));
		}

		[Fact]
		public void PatchIsMovedWithItsMd5IntoItsBundleAndListedByItsMd5Line()
		{
			var bundles = new List<BundleInformation> { new BundleInformation { Bundle = Bundle.BVI }, new BundleInformation { Bundle = Bundle.VMS } };
			var manager = new PatchManager(_fileSystem, _environment, bundles);
			var list = new PatchListInformation();
			var patch = Write(Path.Combine(_dir, "in", "VMS_7.3.1_Patch1.zip"), "x");
			Write(patch + ".md5", "md5 file");
			var vmsFolder = Path.Combine(_environment.PatchDirectory, "VMS");

			// The same patch is added twice, the second time with new content. The entry must be
			// replaced, not duplicated. Its md5 line is computed from the file, since the .md5
			// file only holds "md5 file".
			manager.AddPatchInformation(list, Info(patch));
			Write(patch, "abc");
			manager.AddPatchInformation(list, Info(patch));
			manager.AddPatchInformation(list, Info(Write(Path.Combine(_dir, "in", "Hotfix.zip"), "")));

			// After the second add the source is gone again, the bundle copy holds the newer text
			// and the .md5 file has been moved along unchanged.
			Assert.False(File.Exists(patch));
			Assert.Equal("abc", File.ReadAllText(Path.Combine(vmsFolder, "VMS_7.3.1_Patch1.zip")));
			Assert.Equal("md5 file", File.ReadAllText(Path.Combine(vmsFolder, "VMS_7.3.1_Patch1.zip.md5")));
			var vms = list.PatchList.Single(p => p.Bundle == Bundle.VMS);
			Assert.Equal(vmsFolder, vms.Path);
			Assert.Equal(new[] { MD5_ABC + "  VMS_7.3.1_Patch1.zip" }, vms.Md5sum);
			// A patch that names no bundle goes to the first bundle given.
			Assert.Equal(new[] { MD5_EMPTY + "  Hotfix.zip" }, list.PatchList.Single(p => p.Bundle == Bundle.BVI).Md5sum);
		}
	}
}
