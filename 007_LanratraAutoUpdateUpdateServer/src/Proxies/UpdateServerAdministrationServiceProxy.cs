/*
 * Exposes the administration contract and the token contract through one WCF object and forwards
 * each call, with arguments and result unchanged, to the injected service. As with the client-side
 * proxy, a single instance with multiple concurrency means the administration service may receive
 * several calls at once. The object keeps no state beyond the two references checked in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.ServiceContracts;

namespace Lanratra.AutoUpdate.UpdateServer.Proxies
{
    /// <summary>
    /// The one instance behind the administration host's Admin and Auth endpoints; hands every call on.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UpdateServerAdministrationServiceProxy : IUpdateServerAdministrationContract, IAuthorizationManagerContract
    {
        /// <summary>
        /// Receives every administration call, both reads and changes.
        /// </summary>
        private readonly IUpdateServerAdministrationContract _administrationService;
        /// <summary>
        /// Receives only GetToken.
        /// </summary>
        private readonly IAuthorizationManagerContract _authorizationManager;

        /// <summary>
        /// Throws on a null service, so the host never starts with a proxy that forwards to
        /// nothing.
        /// </summary>
        public UpdateServerAdministrationServiceProxy(IUpdateServerAdministrationContract administrationService, IAuthorizationManagerContract authorizationManager)
        {
            _administrationService = administrationService ?? throw new ArgumentNullException(nameof(administrationService));
            _authorizationManager = authorizationManager ?? throw new ArgumentNullException(nameof(authorizationManager));
        }

        /// <summary>
        /// The two time queries return whatever DateTime the service reports, including its Kind;
        /// nothing is converted here.
        /// </summary>
        public DateTime GetLastSuccessfulDownloadTime() => _administrationService.GetLastSuccessfulDownloadTime();

        public DateTime GetLastSuccessfulConnectTime() => _administrationService.GetLastSuccessfulConnectTime();

        /// <summary>
        /// The array is returned as the service built it; an empty array or null passes through
        /// unchanged.
        /// </summary>
        public ClientInformation[] GetAllClients() => _administrationService.GetAllClients();

        public GroupListInformation GetAllGroupsWithClients() => _administrationService.GetAllGroupsWithClients();

        public bool GroupExists(string groupName) => _administrationService.GroupExists(groupName);

        /// <summary>
        /// The boolean result of each changing call comes from the service; the proxy adds no retry
        /// or rollback.
        /// </summary>
        public bool AddOrUpdateGroup(GroupInformation updatedOrNewGroup) => _administrationService.AddOrUpdateGroup(updatedOrNewGroup);

        /// <summary>
        /// The list of client names is handed on as received.
        /// </summary>
        public bool DeleteFollowingClients(List<string> clientsToDelete) => _administrationService.DeleteFollowingClients(clientsToDelete);

        public bool DeleteGroup(string groupName) => _administrationService.DeleteGroup(groupName);

        /// <summary>
        /// Both names keep their positions when handed on, so swapping them here would rename the
        /// wrong group.
        /// </summary>
        public bool RenameGroup(string oldName, string newName) => _administrationService.RenameGroup(oldName, newName);

        /// <summary>
        /// These setters are the administration contract's own. The download endpoint's setters of
        /// the same names live on the upload manager.
        /// </summary>
        public void SetUpdateListInformation(UpdateListInformation updateListInformation) => _administrationService.SetUpdateListInformation(updateListInformation);

        public void SetPatchListInformation(PatchListInformation patchListInformation) => _administrationService.SetPatchListInformation(patchListInformation);

        public UpdateListInformation GetUpdates() => _administrationService.GetUpdates();

        public PatchListInformation GetPatches() => _administrationService.GetPatches();

        /// <summary>
        /// Whatever the online checks do runs inside the service during the call, so the caller
        /// waits for it.
        /// </summary>
        public bool CheckForPatchesOnline() => _administrationService.CheckForPatchesOnline();

        public bool CheckForUpdatesOnline() => _administrationService.CheckForUpdatesOnline();

        /// <summary>
        /// Progress values are fetched from the service at each call; the proxy caches nothing.
        /// </summary>
        public DownloadProgress GetPatchDownloadProgress() => _administrationService.GetPatchDownloadProgress();

        public DownloadProgress GetUpdateDownloadProgress() => _administrationService.GetUpdateDownloadProgress();

        /// <summary>
        /// Forwarded directly; any order between the readiness check and starting distribution is
        /// left to the caller and the service.
        /// </summary>
        public bool StartDistributingPatchesAndUpdate() => _administrationService.StartDistributingPatchesAndUpdate();

        public bool UpdateOrPatchesReadyForDistribution() => _administrationService.UpdateOrPatchesReadyForDistribution();

        /// <summary>
        /// A void call: its outcome shows only through the service's other queries or an exception.
        /// </summary>
        public void StartDownloadOfUpdatesOrPatches() => _administrationService.StartDownloadOfUpdatesOrPatches();

        /// <summary>
        /// Token requests on the administration host also go through the open Auth contract, so
        /// admin clients can get a token before any other call.
        /// </summary>
        public string GetToken() => _authorizationManager.GetToken();

        /// <summary>
        /// The services are disposed by the update server itself.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
