using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.UpdateServer.DAO;
using Lanratra.AutoUpdate.UpdateServer.Environment;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using Xunit;

namespace Lanratra.Tests
{
	/// <summary>
	/// The update server's data files, read and written through real files in a temporary folder.
	/// </summary>
	public class UpdateServerDaoTests : IDisposable
	{
		/// <summary>
		/// Each test gets its own folder under the temp path, so tests running side by side never
		/// share data files.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "dao-" + Guid.NewGuid().ToString("N"));
		private readonly System.IO.Abstractions.FileSystem _fileSystem = new System.IO.Abstractions.FileSystem();
		/// <summary>
		/// DAOs created by a test are kept here so Dispose can release them before the folder is
		/// deleted.
		/// </summary>
		private readonly List<IDisposable> _daos = new List<IDisposable>();

		public void Dispose()
		{
			// Disposing comes before the delete so no DAO still holds a file in the folder.
			_daos.ForEach(d => d.Dispose());
			if (Directory.Exists(_dir))
				Directory.Delete(_dir, true);
		}

		private GroupListInformationDAO NewGroups()
		{
			var dao = new GroupListInformationDAO(_fileSystem, Path.Combine(_dir, DataAccessManager.GROUPS_FILE));
			_daos.Add(dao);
			// A fresh folder has no groups file yet, so Read answers false; this pins that every
			// test starts with no groups.
			Assert.False(dao.Read());
			return dao;
		}

		private static ClientInformation Client(string ip, CurrentClientState state = CurrentClientState.Unknown) =>
			new ClientInformation { IPAdress = ip, CurrentStateOfClient = state };

		private static GroupInformation Group(string name, params string[] ips) => new GroupInformation
		{
			GroupName = name,
			ClientInformations = ips.Select(ip => Client(ip)).ToList(),
			DownloadTime = new DateTime(2030, 1, 1, 8, 0, 0),
			UpdateTime = new DateTime(2030, 1, 2, 8, 0, 0),
			PatchTime = new DateTime(2030, 1, 3, 8, 0, 0),
			UpdateAndPatchDelayMinutes = 15,
			Guid = Guid.NewGuid()
		};

		private static string[] Ips(GroupInformation group) => group.ClientInformations.Select(c => c.IPAdress).ToArray();

		[Fact]
		public void GetGroupRegistersUnknownClientsInDefaultAndGivesKnownClientsPosition()
		{
			var groups = NewGroups();

			Assert.Null(groups.GetGroup(Client("10.0.0.1"), out var delay));
			Assert.Null(groups.GetGroup(Client("10.0.0.2"), out delay));
			// A blank IP address is not registered, so only the two real clients reach "default".
			Assert.Null(groups.GetGroup(Client(" "), out delay));
			// The first unknown clients create a single "default" group and are kept in the order
			// they reported.
			Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, Ips(groups.GetAllGroups().GroupList.Single()));

			Assert.True(groups.AddOrUpdateGroup(Group("first", "10.0.0.9")));
			Assert.True(groups.AddOrUpdateGroup(Group("second", "10.0.0.7", "10.0.0.8")));

			// A known client's newest report replaces the stored one in place; its position is the delay.
			var group = groups.GetGroup(Client("10.0.0.8", CurrentClientState.Downloading), out delay);
			Assert.Equal("second", group.GroupName);
			Assert.Equal(1, delay);
			Assert.Equal(CurrentClientState.Downloading, group.ClientInformations[1].CurrentStateOfClient);
			Assert.Equal("default", groups.GetGroup(Client("10.0.0.2"), out delay).GroupName);
			Assert.Equal(1, delay);
		}

		[Fact]
		public void GroupChangesMoveClientsBetweenGroupAndDefault()
		{
			var groups = NewGroups();
			foreach (var ip in new[] { "10.0.0.1", "10.0.0.2", "10.0.0.3" })
				groups.GetGroup(Client(ip), out _);

			Assert.True(groups.AddOrUpdateGroup(Group("site", "10.0.0.1", "10.0.0.2")));
			// Clients named in a new group leave "default", which stays at GroupList[0].
			Assert.Equal(new[] { "10.0.0.3" }, Ips(groups.GetAllGroups().GroupList[0]));

			// The replaced group's clients go back to "default" before the new group takes its own.
			Assert.True(groups.AddOrUpdateGroup(Group("site", "10.0.0.2")));
			Assert.Equal(new[] { "10.0.0.3", "10.0.0.1" }, Ips(groups.GetAllGroups().GroupList[0]));
			Assert.Equal(new[] { "10.0.0.2" }, Ips(groups.GetAllGroups().GroupList.Single(g => g.GroupName == "site")));

			Assert.True(groups.RenameGroup("site", "lab"));
			// Renaming a group that no longer exists answers false and changes nothing.
			Assert.False(groups.RenameGroup("site", "other"));
			Assert.True(groups.GroupExists("lab"));
			Assert.False(groups.GroupExists("site"));

			Assert.True(groups.DeleteFollowingClients(new List<string> { "10.0.0.2", "10.0.0.3" }));
			// GetClientInformation spans all groups, so the one remaining client is the whole
			// result.
			Assert.Equal(new[] { "10.0.0.1" }, groups.GetClientInformation().Select(c => c.IPAdress));

			Assert.True(groups.AddOrUpdateGroup(Group("lab", "10.0.0.5")));
			Assert.True(groups.DeleteGroup("lab"));
			// Deleting a group moves its clients to the end of "default", which is then the only
			// group.
			Assert.Equal(new[] { "10.0.0.1", "10.0.0.5" }, Ips(groups.GetAllGroups().GroupList.Single()));
		}

		[Fact]
		public void ReadyStatusAndRestartFollowTheDefaultGroup()
		{
			var groups = NewGroups();
			// With no clients at all, the ready check answers true.
			Assert.True(groups.CheckReadyStatusInDefaultGroup());

			groups.GetGroup(Client("10.0.0.1", CurrentClientState.ReadyForMaintenance), out _);
			groups.GetGroup(Client("10.0.0.2"), out _);
			// A client still in the Unknown state does not block readiness.
			Assert.True(groups.CheckReadyStatusInDefaultGroup());

			groups.GetGroup(Client("10.0.0.2", CurrentClientState.Installing), out _);
			// One client in Installing is enough to make the check false.
			Assert.False(groups.CheckReadyStatusInDefaultGroup());

			groups.AddOrUpdateGroup(Group("site", "10.0.0.3"));
			// The restart flag applies to the clients of groups other than "default", and never to
			// an unregistered client.
			groups.SetGroupRestart(true);
			Assert.False(groups.IsClientRestartNecessary(Client("10.0.0.1")));
			Assert.True(groups.IsClientRestartNecessary(Client("10.0.0.3")));
			Assert.False(groups.IsClientRestartNecessary(Client("10.0.0.4")));

			groups.DeleteGroup("default");
			// Without a "default" group the check answers false, unlike the empty "default" above.
			Assert.False(groups.CheckReadyStatusInDefaultGroup());
		}

		private UpdateListInformationDAO NewUpdates(params UpdateInformation[] updates)
		{
			var dao = new UpdateListInformationDAO(_fileSystem, Path.Combine(_dir, DataAccessManager.UPDATE_LIST_FILE));
			// The missing file leaves an empty list, and the read result is ignored because the
			// test fills the list itself.
			dao.Read();
			dao.DataObject.UpdateList.AddRange(updates);
			return dao;
		}

		private static readonly ProductInformation Client1 = new ProductInformation { Product = Product.VMSClient, Description = "Client" };
		private static readonly BundleInformation Vms = new BundleInformation { Bundle = Bundle.VMS, Description = "VMS", ProductInformationList = { Client1 } };

		private static UpdateInformation Update(string version, params string[] md5) =>
			new UpdateInformation { Bundle = Bundle.VMS, Product = Product.VMSClient, Version = version, Md5sum = md5, Path = "/u/" + version };

		[Fact]
		public void UpdatesAreOfferedOnlyToGroupsAndOnlyWithChecksums()
		{
			var site = Group("site");

			// A client with no group is offered nothing: not available, a download time of
			// DateTime.MaxValue, and no checksums.
			var none = NewUpdates(Update("7.3", "abc  a.zip")).GetGroupUpdateInformation(null, 0, false, Vms, Client1);
			Assert.False(none.Available);
			Assert.Equal(DateTime.MaxValue, none.DownloadDateTime);
			Assert.Empty(none.Md5sum);

			// An update without a checksum is withheld, but the group's download time is still
			// reported.
			var noChecksum = NewUpdates(Update("7.3")).GetGroupUpdateInformation(site, 2, false, Vms, Client1);
			Assert.False(noChecksum.Available);
			Assert.Equal(string.Empty, noChecksum.Version);
			Assert.Equal(site.DownloadTime, noChecksum.DownloadDateTime);

			var update = NewUpdates(Update("7.3", "abc  a.zip")).GetGroupUpdateInformation(site, 3, false, Vms, Client1);
			Assert.True(update.Available);
			Assert.Equal("7.3", update.Version);
			Assert.Equal("/u/7.3", update.Path);
			// The delay scales the group's minutes: position 3 × 15 minutes = 45 minutes after
			// DownloadTime.
			Assert.Equal(site.DownloadTime.AddMinutes(45), update.DownloadDateTime);
			Assert.Equal(site.UpdateTime, update.UpdateDateTime);
			Assert.Equal(site.Guid, update.Guid);
		}

		[Fact]
		public void DefaultGroupGetsUpdatesAtOnceAndANewTriggerWhenReady()
		{
			var defaultGroup = Group("default");
			var oldGuid = defaultGroup.Guid;
			var updates = NewUpdates(Update("7.3", "abc  a.zip"));

			var update = updates.GetGroupUpdateInformation(defaultGroup, 4, false, Vms, Client1);
			// The default group gets DateTime.MinValue as its download time and is marked
			// NoPatchOrUpdate.
			Assert.Equal(DateTime.MinValue, update.DownloadDateTime);
			Assert.True(update.NoPatchOrUpdate);
			Assert.False(update.ExplicitTriggered);
			Assert.Equal(oldGuid, update.Guid);

			// An explicit trigger issues a new Guid and writes it back into the group object
			// passed in.
			update = updates.GetGroupUpdateInformation(defaultGroup, 4, true, Vms, Client1);
			Assert.True(update.ExplicitTriggered);
			Assert.NotEqual(oldGuid, update.Guid);
			Assert.Equal(update.Guid, defaultGroup.Guid);
		}

		[Fact]
		public void AddedUpdatesReplaceTheirBundleAndProductUnlessAVersionIsMissing()
		{
			var updates = NewUpdates(Update("7.2", "old"));

			// A list holding any entry with an empty version is refused whole, so the stored 7.2
			// remains.
			updates.AddUpdateListInformationForBundle(Bundle.VMS, new UpdateListInformation { UpdateList = { Update("7.4", "new"), Update("") } });
			Assert.Equal("7.2", updates.DataObject.UpdateList.Single().Version);

			// A complete list replaces the bundle's entries and is written to the file, as the
			// fresh DAO below reads back.
			updates.AddUpdateListInformationForBundle(Bundle.VMS, new UpdateListInformation { UpdateList = { Update("7.4", "new") } });
			var reread = NewUpdates();
			Assert.True(reread.Read());
			Assert.Equal("7.4", reread.DataObject.UpdateList.Single().Version);
		}

		private PatchListInformationDAO NewPatches(params PatchInformation[] patches)
		{
			var dao = new PatchListInformationDAO(_fileSystem, new TestEnvironment(_dir), Path.Combine(_dir, DataAccessManager.PATCH_LIST_FILE));
			dao.Read();
			dao.DataObject.PatchList.AddRange(patches);
			return dao;
		}

		private static PatchInformation Patch(params string[] md5) => new PatchInformation { Bundle = Bundle.VMS, Md5sum = md5, Path = "/p" };

		[Fact]
		public void PatchesFollowTheGroupScheduleAndTheDefaultGroupsTrigger()
		{
			var site = Group("site");
			var defaultGroup = Group("default");
			var oldGuid = defaultGroup.Guid;

			var none = NewPatches(Patch("abc  p.zip")).GetGroupPatchInformation(null, 0, false, Vms);
			Assert.Empty(none.Md5sum);
			Assert.Equal(DateTime.MaxValue, none.PatchDateTime);
			// A patch without checksums gives an empty Md5sum even for a group.
			Assert.Empty(NewPatches(Patch()).GetGroupPatchInformation(site, 1, false, Vms).Md5sum);

			var patches = NewPatches(Patch("abc  p.zip"));
			var patch = patches.GetGroupPatchInformation(site, 2, false, Vms);
			Assert.Equal(new[] { "abc  p.zip" }, patch.Md5sum);
			Assert.Equal("/p", patch.Path);
			Assert.Equal(site.PatchTime, patch.PatchDateTime);
			// Position 2 × 15 minutes = 30 minutes after the group's DownloadTime.
			Assert.Equal(site.DownloadTime.AddMinutes(30), patch.DownloadDateTime);

			patch = patches.GetGroupPatchInformation(defaultGroup, 2, false, Vms);
			Assert.Equal(DateTime.MinValue, patch.DownloadDateTime);
			Assert.Equal(oldGuid, patch.Guid);
			Assert.False(patch.ExplicitTriggered);

			patch = patches.GetGroupPatchInformation(defaultGroup, 2, true, Vms);
			Assert.True(patch.ExplicitTriggered);
			Assert.NotEqual(oldGuid, patch.Guid);
			Assert.Equal(patch.Guid, defaultGroup.Guid);
		}

		[Fact]
		public void ObsoleteDownloadOptionIsReadAsDoNothingAndWrittenBack()
		{
			var file = Path.Combine(_dir, DataAccessManager.SERVER_CONFIGURATION_FILE);
			var configuration = new ServerConfigurationDAO(_fileSystem, file);
			// A missing configuration file reads as false and leaves the defaults in place.
			Assert.False(configuration.Read());
			Assert.Equal(new ServerConfiguration().Port, configuration.DataObject.Port);

			configuration.DataObject.DownloadFromInternet = DownloadOption.DownloadOnlyLocalDist;
			Assert.True(configuration.Write());

			// The obsolete option is turned into DoNothing on reading, and the file written in its
			// place holds DoNothing as well.
			Assert.True(configuration.Read());
			Assert.Equal(DownloadOption.DoNothing, configuration.DataObject.DownloadFromInternet);
			Assert.Contains("<DownloadFromInternet>DoNothing</DownloadFromInternet>", File.ReadAllText(file));
		}

		[Fact]
		public void WriteAllThenReadAllInANewManagerGivesBackTheData()
		{
			var environment = new TestEnvironment(_dir);
			var first = new DataAccessManager(_fileSystem, environment);
			_daos.Add(first.GroupListInformationDAO);
			Assert.False(first.ReadAll());

			var client = Client("10.0.0.1", CurrentClientState.ReadyForMaintenance);
			client.ServiceContract = new DateTime(2031, 5, 1);
			client.InstalledBundles.Add(Vms);
			first.GroupListInformationDAO.GetGroup(client, out _);
			// This entry is added directly because GetGroup would not register a blank address.
			first.GroupListInformationDAO.GetAllGroups().GroupList[0].ClientInformations.Add(Client(""));
			first.GroupListInformationDAO.AddOrUpdateGroup(Group("site", "10.0.0.2"));
			first.ServerConfigurationDAO.DataObject.Port = 9443;
			first.ServerConfigurationDAO.DataObject.MainBundle = Bundle.Ocularis;
			first.UpdateListInformationDAO.DataObject.UpdateList.Add(Update("7.3", "abc  a.zip"));
			first.PatchListInformationDAO.DataObject.PatchList.Add(Patch("abc  p.zip"));
			Assert.True(first.WriteAll());
			// Other XML readers take each file by the encoding its declaration names.
			Assert.All(Directory.GetFiles(_dir, "*.xml"), file => new System.Xml.XmlDocument().Load(file));

			var second = new DataAccessManager(_fileSystem, environment);
			_daos.Add(second.GroupListInformationDAO);
			Assert.True(second.ReadAll());

			// The entry without an IP address is dropped on reading.
			var groups = second.GroupListInformationDAO.GetAllGroups().GroupList;
			Assert.Equal(new[] { "default", "site" }, groups.Select(g => g.GroupName));
			var read = groups[0].ClientInformations.Single();
			Assert.Equal(("10.0.0.1", CurrentClientState.ReadyForMaintenance, client.ServiceContract), (read.IPAdress, read.CurrentStateOfClient, read.ServiceContract));
			Assert.Equal((Bundle.VMS, Product.VMSClient), (read.InstalledBundles.Single().Bundle, read.InstalledBundles.Single().ProductInformationList.Single().Product));
			// The group's Guid and its times survive the write and read unchanged.
			Assert.Equal(groups[1].Guid, first.GroupListInformationDAO.GetAllGroups().GroupList[1].Guid);
			Assert.Equal(new DateTime(2030, 1, 1, 8, 0, 0), groups[1].DownloadTime);

			Assert.Equal((9443, Bundle.Ocularis), (second.ServerConfigurationDAO.DataObject.Port, second.ServerConfigurationDAO.DataObject.MainBundle));
			var update = second.UpdateListInformationDAO.DataObject.UpdateList.Single();
			Assert.Equal(("7.3", "/u/7.3", "abc  a.zip"), (update.Version, update.Path, update.Md5sum.Single()));
			Assert.Equal(new[] { "abc  p.zip" }, second.PatchListInformationDAO.DataObject.PatchList.Single().Md5sum);
		}
	}
}
