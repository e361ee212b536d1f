/*
 * Owns the four data access objects behind the update server's XML files, all placed in the
 * environment's configuration directory. It loads or saves them as a group. Callers reach each
 * object through its property, while ReadAll and WriteAll process all four in one call and return
 * true only if every one succeeded.
 */
using System.IO;
using System.IO.Abstractions;
using Lanratra.AutoUpdate.UpdateServer.DAO;
using Lanratra.AutoUpdate.UpdateServer.Environment;

namespace Lanratra.AutoUpdate.UpdateServer.Managers
{
    public class DataAccessManager : IDataAccessManager
    {
        public const string GROUPS_FILE = "clientsAndGroups.xml";
        public const string SERVER_CONFIGURATION_FILE = "updateserver.conf.xml";
        public const string UPDATE_LIST_FILE = "updates.xml";
        public const string PATCH_LIST_FILE = "patches.xml";

        private readonly IServerConfigurationDAO _serverConfigurationDAO;
        private readonly IGroupListInformationDAO _groupListInformationDAO;
        private readonly IPatchListInformationDAO _patchListInformationDAO;
        private readonly IUpdateListInformationDAO _updateListInformationDAO;

        public DataAccessManager(
            IFileSystem fileSystem,
            IUpdateServerEnvironment environment
        )
        {
            _groupListInformationDAO = new GroupListInformationDAO(fileSystem, Path.Combine(environment.ConfigurationDirectory, GROUPS_FILE));
            _serverConfigurationDAO = new ServerConfigurationDAO(fileSystem, Path.Combine(environment.ConfigurationDirectory, SERVER_CONFIGURATION_FILE));
            // Of the four, only the patch list object also receives the environment itself.
            _patchListInformationDAO = new PatchListInformationDAO(fileSystem, environment, Path.Combine(environment.ConfigurationDirectory, PATCH_LIST_FILE));
            _updateListInformationDAO = new UpdateListInformationDAO(fileSystem, Path.Combine(environment.ConfigurationDirectory, UPDATE_LIST_FILE));
        }

        public IServerConfigurationDAO ServerConfigurationDAO => _serverConfigurationDAO;

        public IGroupListInformationDAO GroupListInformationDAO => _groupListInformationDAO;

        public IPatchListInformationDAO PatchListInformationDAO => _patchListInformationDAO;

        public IUpdateListInformationDAO UpdateListInformationDAO => _updateListInformationDAO;

        /// <summary>
        /// Every Read runs even after an earlier one fails, because each call stands before
        /// "&amp;&amp; success". With the operands swapped, evaluation would short-circuit and skip
        /// the remaining reads after the first failure. The order is groups, server configuration,
        /// updates, then patches.
        /// </summary>
        public bool ReadAll()
        {
            var success = _groupListInformationDAO.Read();
            success = _serverConfigurationDAO.Read() && success;
            success = _updateListInformationDAO.Read() && success;
            success = _patchListInformationDAO.Read() && success;
            return success;
        }

        /// <summary>
        /// Uses the same pattern as ReadAll, so all four writes are attempted. Here patches are
        /// written before updates, the reverse of the read order.
        /// </summary>
        public bool WriteAll()
        {
            var success = _groupListInformationDAO.Write();
            success = _serverConfigurationDAO.Write() && success;
            success = _patchListInformationDAO.Write() && success;
            success = _updateListInformationDAO.Write() && success;
            return success;
        }
    }
}
