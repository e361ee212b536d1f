/*
 * Exposes three service contracts through one WCF object and forwards each call, with its
 * arguments and result unchanged, to the matching injected service. With a single instance and
 * multiple concurrency, WCF may run several calls on this object at once. Each wrapped service
 * therefore sees concurrent calls from all clients. The proxy holds no state of its own beyond the
 * three references set in the constructor.
 */
using System;
using System.IO;
using System.ServiceModel;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.ServiceContracts;
using SolneDor.UpdateServer.ServiceContracts;

namespace Lanratra.AutoUpdate.UpdateServer.Proxies
{
    /// <summary>
    /// The one instance behind the client host's Update, Download and Auth endpoints; hands every call on.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UpdateClientServiceProxy : IUpdateClientContract, IUploadManagerContract, IAuthorizationManagerContract
    {
        /// <summary>
        /// Receives every IUpdateClientContract call.
        /// </summary>
        private readonly IUpdateClientContract _updateClientService;
        /// <summary>
        /// Receives the file download and file check calls, plus the two list setters of
        /// IUploadManagerContract.
        /// </summary>
        private readonly IUploadManagerContract _uploadManager;
        /// <summary>
        /// Receives token requests; only GetToken goes here.
        /// </summary>
        private readonly IAuthorizationManagerContract _authorizationManager;

        /// <summary>
        /// A null argument throws here, so a proxy never exists that forwards to a missing service.
        /// </summary>
        public UpdateClientServiceProxy(IUpdateClientContract updateClientService, IUploadManagerContract uploadManager, IAuthorizationManagerContract authorizationManager)
        {
            _updateClientService = updateClientService ?? throw new ArgumentNullException(nameof(updateClientService));
            _uploadManager = uploadManager ?? throw new ArgumentNullException(nameof(uploadManager));
            _authorizationManager = authorizationManager ?? throw new ArgumentNullException(nameof(authorizationManager));
        }

        /// <summary>
        /// The ClientInformation object is handed on as received, with no checks at this layer.
        /// </summary>
        public bool RestartNecessary(ClientInformation clientInformation) => _updateClientService.RestartNecessary(clientInformation);

        public UpdateListInformation GetUpdates(ClientInformation clientInformation) => _updateClientService.GetUpdates(clientInformation);

        public PatchListInformation GetPatches(ClientInformation clientInformation) => _updateClientService.GetPatches(clientInformation);

        public UpdateInformation UpdatesAvailable(ClientInformation clientInformation) => _updateClientService.UpdatesAvailable(clientInformation);

        /// <summary>
        /// The 64 variant goes to its own method on the service, not to UpdatesAvailable.
        /// </summary>
        public UpdateInformation UpdatesAvailable64(ClientInformation clientInformation) => _updateClientService.UpdatesAvailable64(clientInformation);

        public PatchInformation PatchesAvailable(ClientInformation clientInformation) => _updateClientService.PatchesAvailable(clientInformation);

        public void SendInformation(ClientInformation clientInformation) => _updateClientService.SendInformation(clientInformation);

        /// <summary>
        /// The returned stream goes straight back to WCF, which reads it while sending the reply.
        /// Per the download contract, the client then calls FinishedFile to free its slot.
        /// </summary>
        public Stream DownloadUpdateFile(string file, string bundleAsString, string productAsString) => _uploadManager.DownloadUpdateFile(file, bundleAsString, productAsString);

        public Stream DownloadPatchFile(string file, string bundleAsString) => _uploadManager.DownloadPatchFile(file, bundleAsString);

        public Stream GetFile(string file) => _uploadManager.GetFile(file);

        public Stream GetFile64(string file) => _uploadManager.GetFile64(file);

        /// <summary>
        /// Any per-caller state this call touches lives in the upload manager, not in the proxy.
        /// </summary>
        public void FinishedFile() => _uploadManager.FinishedFile();

        /// <summary>
        /// These two setters belong to the interface but carry no OperationContract. They are
        /// reached in process, not through the Download endpoint.
        /// </summary>
        public void SetUpdateListInformation(UpdateListInformation updateListInformation) => _uploadManager.SetUpdateListInformation(updateListInformation);

        public void SetPatchListInformation(PatchListInformation patchListInformation) => _uploadManager.SetPatchListInformation(patchListInformation);

        public bool CheckFile64(string file) => _uploadManager.CheckFile64(file);

        /// <summary>
        /// Boolean results reach HTTP callers as JSON, per the contract's WebGet settings.
        /// </summary>
        public bool CheckFile(string file) => _uploadManager.CheckFile(file);

        /// <summary>
        /// Served on the Auth endpoint. AuthorizationManagerService lets that contract name through
        /// without a bearer token, so a client can fetch its first token here.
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
