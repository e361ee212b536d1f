using System;
using System.Collections.Generic;
using System.Linq;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.Factories;
using Lanratra.AutoUpdate.Base.ServiceContracts;
using Lanratra.AutoUpdate.UpdateServer.Factories;
using Lanratra.AutoUpdate.UpdateServer.Helper;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.Services
{
/// <summary>
/// Service-Methoden, die ein Client aufrufen kann.
/// </summary>
public class UpdateClientService : IUpdateClientContract, IDisposable
{
#region Private Members

private readonly IDataAccessManager _dataAccessManager;
private readonly IBundleManagerFactory _bundleManagerFactory;
private readonly SessionHelper _sessionHelper;
private readonly ILogger _log;
private readonly BundleInformation _fallbackBundleInformation;
private readonly ProductInformation _fallbackProductInformation;

#endregion

#region Public Methods

/// <summary>
/// Initialisiert eine Instanz der <see cref="UpdateClientService"/>-Klasse.
/// </summary>
public UpdateClientService(IDataAccessManager dataAccessManager, IBundleManagerFactory bundleManagerFactory, SessionHelper sessionHelper)
{
    this._log = LoggerFactory.GetLogger(typeof (UpdateClientService));
    this._dataAccessManager = dataAccessManager ?? throw new ArgumentNullException(nameof (dataAccessManager));
    this._bundleManagerFactory = bundleManagerFactory ?? throw new ArgumentNullException(nameof (bundleManagerFactory));
    this._sessionHelper = sessionHelper ?? throw new ArgumentNullException(nameof (sessionHelper));
    // The main bundle is read once per service instance, so the obsolete single-bundle methods
    // answer from the bundle installed when this instance was created.
    this._fallbackBundleInformation = this._bundleManagerFactory.GetInstalledMainBundleInformation();
    // Prefer the VMSClient product of the installed main bundle; if none matches, take its first
    // product. The value stays null when there is no main bundle or it has no products.
    this._fallbackProductInformation = this._fallbackBundleInformation?.ProductInformationList?.FirstOrDefault(p => p.Product == Lanratra.AutoUpdate.Base.Enums.Product.VMSClient) ?? this._fallbackBundleInformation?.ProductInformationList?.FirstOrDefault();
}

/// <summary>
/// Prüft ob Anpassungen Neustart erfordern
/// </summary>
/// <param name="clientInformation">ClientInformation.</param>
/// <returns></returns>
public bool RestartNecessary(ClientInformation clientInformation)
{
    // Clients without an IP address, and a null clientInformation, are never told to restart and
    // never reach the group lookup.
    if (string.IsNullOrWhiteSpace(clientInformation?.IPAdress))
    {
        return false;
    }

    return this._dataAccessManager.GroupListInformationDAO.IsClientRestartNecessary(clientInformation);
}

/// <summary>
/// Rufen Sie Update-Informationen ab.
/// </summary>
/// <param name="clientInformation">ClientInformation.</param>
/// <returns>UpdateListInformation.</returns>
public UpdateListInformation GetUpdates(ClientInformation clientInformation)
{
    var resUpdateList = new UpdateListInformation();

    try
    {
        // The group is looked up once and reused for all bundles; the client's delay comes back
        // through the out parameter.
        GroupInformation info = _dataAccessManager.GroupListInformationDAO.GetGroup(clientInformation, out int delay);

        foreach (var bundle in clientInformation.InstalledBundles)
        {
            foreach (var prodInfo in bundle.ProductInformationList)
            {
                // One entry is added per installed product of each installed bundle, so a client
                // with two bundles of three products each gets six entries. The default group
                // ready status is queried again for every entry.
                resUpdateList.UpdateList.Add(_dataAccessManager.UpdateListInformationDAO.GetGroupUpdateInformation(
                    info, delay, this._dataAccessManager.GroupListInformationDAO.CheckReadyStatusInDefaultGroup(),
                    bundle, prodInfo));
            }
        }
    }
    catch (Exception ex)
    {
        // Only the message is logged; the original exception is rethrown unchanged, so the caller
        // still receives the fault.
        this._log.Error(nameof (GetUpdates), "Exception in GetUpdates! Message: " + ex.Message);
        throw;
    }

    return resUpdateList;
}

/// <summary>
/// Rufen Sie Fixinformationen ab.
/// </summary>
/// <param name="clientInformation">Client-Information.</param>
/// <returns>Liste von Fixinformationen.</returns>
public PatchListInformation GetPatches(ClientInformation clientInformation)
{
    var resPatchListInformation = new PatchListInformation();

    try
    {
        GroupInformation info = _dataAccessManager.GroupListInformationDAO.GetGroup(clientInformation, out int delay);

        foreach (var bundle in clientInformation.InstalledBundles)
        {
            // Unlike GetUpdates, patches are gathered per bundle, not per product.
            resPatchListInformation.PatchList.Add(_dataAccessManager.PatchListInformationDAO.GetGroupPatchInformation(
                info, delay, this._dataAccessManager.GroupListInformationDAO.CheckReadyStatusInDefaultGroup(), bundle));
        }
    }
    catch (Exception ex)
    {
        this._log.Error(nameof (GetPatches), "Exception in GetPatches! Message: " + ex.Message);
        throw;
    }

    return resPatchListInformation;
}

/// <summary>
/// Übertragen der Pingdaten des Clients an den UpdateServer
/// </summary>
/// <param name="clientInformation">Die Client Informationen.</param>
[Obsolete("New UpdateAgents should use GetUpdatesForBundle instead!")]
public UpdateInformation UpdatesAvailable(ClientInformation clientInformation)
{
    var info = _dataAccessManager.GroupListInformationDAO.GetGroup(clientInformation, out int delay);

    // Old agents report no bundles, so the answer is built from the fallback bundle and product
    // chosen in the constructor.
    var updateInformation = _dataAccessManager.UpdateListInformationDAO.GetGroupUpdateInformation(info, delay, this._dataAccessManager.GroupListInformationDAO.CheckReadyStatusInDefaultGroup(), _fallbackBundleInformation, _fallbackProductInformation);
    // Available is forced to true whatever the lookup returned, so old agents always go on to ask
    // for the update.
    updateInformation.Available = true;

    _log.Debug(nameof (UpdatesAvailable), $"Returning UpdateInformation to old updateAgent in {info?.GroupName}: {updateInformation}");
    return updateInformation;
}

/// <summary>
/// Übertragen der Pingdaten des Clients an den UpdateServer
/// </summary>
/// <param name="clientInformation">Die Client Informationen.</param>
[Obsolete("New UpdateAgents should use GetUpdates method.")]
public UpdateInformation UpdatesAvailable64(ClientInformation clientInformation)
{
    return this.UpdatesAvailable(clientInformation);
}

/// <summary>
/// Übertragen der Pingdaten des Clients an den UpdateServer
/// </summary>
/// <param name="clientInformation">Die Client Informationen.</param>
[Obsolete("New UpdateAgents should use GetPatches method.")]
public PatchInformation PatchesAvailable(ClientInformation clientInformation)
{
    var info = this._dataAccessManager.GroupListInformationDAO.GetGroup(clientInformation, out int delay);
    var patchInformation = _dataAccessManager.PatchListInformationDAO.GetGroupPatchInformation(info, delay, this._dataAccessManager.GroupListInformationDAO.CheckReadyStatusInDefaultGroup(), _fallbackBundleInformation);

    // Checksums are only sent to clients that have an IP address and report at least one installed
    // feature; everyone else gets the group patch information without them.
    if (clientInformation != null && !string.IsNullOrWhiteSpace(clientInformation.IPAdress) && clientInformation.InstalledFeatures.Any())
    {
        patchInformation.Md5sum = GetMd5PatchesForAllBundles();
    }

    _log.Debug(nameof (PatchesAvailable), $"Returning PatchInformation to old updateAgent in {info?.GroupName}: {patchInformation}");
    return patchInformation;
}

/// <summary>
/// Get all md5 of the patches for the installed main bundle
/// </summary>
/// <returns>List with md5 of the needed patches</returns>

[Obsolete("New UpdateAgents should use GetPatches method.")]
private string[] GetMd5PatchesForAllBundles()
{
    List<string> resMd5 = new List<string>();
    // Unlike the fallback field, this reads the main bundle again on each call, so it follows a
    // bundle installed after this instance was created.
    var bundle = _bundleManagerFactory.GetInstalledMainBundleInformation();
    // Only the first patch entry for the main bundle is used. An empty array is returned when
    // there is no such entry or it has no checksums.
    var patchInformation = _dataAccessManager.PatchListInformationDAO.DataObject.PatchList.FirstOrDefault(b => b.Bundle == bundle?.Bundle);

    if (patchInformation?.Md5sum != null && patchInformation.Md5sum.Any())
    {
        resMd5.AddRange(patchInformation.Md5sum);
    }

    return resMd5.ToArray();
}

/// <summary>
/// Setzt die Clientinformationen in Session. Noch kürzlich gesehen
/// </summary>
/// <param name="clientInformation">Die Client Informationen.</param>
public void SendInformation(ClientInformation clientInformation)
{
    // Reports without an IP address are dropped before they reach the session or the group list.
    if (clientInformation == null || string.IsNullOrWhiteSpace(clientInformation.IPAdress))
    {
        return;
    }

    _sessionHelper.RefreshClientInformation(clientInformation);

    // The result is discarded; the call is kept only for what GetGroup does with the client in the
    // group list.
    _dataAccessManager.GroupListInformationDAO.GetGroup(clientInformation, out _);
}

/// <summary>
/// Dispose - writes the group list information.
/// </summary>
public void Dispose()
{
    // The group list is written when the service instance is disposed, so changes from the calls
    // above are persisted at that point.
    _dataAccessManager.GroupListInformationDAO.Write();
}

#endregion
}
}
