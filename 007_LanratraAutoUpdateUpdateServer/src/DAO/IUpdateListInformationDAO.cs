/*
 * Contract for the stored update list, parallel to the patch list contract. Its per-group query
 * takes a delay, default-group readiness, a fallback bundle and product data, and it also adds and
 * removes update-list entries.
 */
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public interface IUpdateListInformationDAO : IDAO<UpdateListInformation>
    {
        UpdateInformation GetGroupUpdateInformation(GroupInformation clientGroup, int delay, bool readyStateInDefaultGroup, BundleInformation fallbackBundleInformation, ProductInformation productInformation);
        void AddUpdateListInformationForBundle(Bundle bundle, UpdateListInformation updateListInformation);
        void RemoveUpdateListInformation(UpdateListInformation updateListInformationToRemove);
    }
}
