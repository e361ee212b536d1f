/*
 * Contract for the stored patch list. Its query takes a client group, a delay, a default-group
 * readiness flag and a bundle. It also adds patch files for a bundle and removes entries.
 */
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Serializable;
using System.Collections.Generic;
using System.IO.Abstractions;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public interface IPatchListInformationDAO : IDAO<PatchListInformation>
    {
        PatchInformation GetGroupPatchInformation(GroupInformation clientGroup, int delay, bool readyStateInDefaultGroup, BundleInformation bundleInformation);
        void AddToPatchListInformation(BundleInformation bundleInformation, List<IFileInfo> newPatchFileInfos);
        void RemovePatchListInformation(PatchListInformation patchListInformationToRemove);
    }
}
