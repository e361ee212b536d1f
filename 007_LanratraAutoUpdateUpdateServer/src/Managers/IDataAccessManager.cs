/*
 * Gives access to the server's four data-access objects and reads or writes all of them together,
 * each call returning a bool.
 */
using Lanratra.AutoUpdate.UpdateServer.DAO;

namespace Lanratra.AutoUpdate.UpdateServer.Managers
{
    public interface IDataAccessManager
    {
        IServerConfigurationDAO ServerConfigurationDAO { get; }
        IGroupListInformationDAO GroupListInformationDAO { get; }
        IPatchListInformationDAO PatchListInformationDAO { get; }
        IUpdateListInformationDAO UpdateListInformationDAO { get; }
        bool ReadAll();
        bool WriteAll();
    }
}
