/*
 * Loads and saves the server configuration through a ServerConfigurationSerializer. On each
 * successful read, it replaces the retired download options DownloadOnly and DownloadOnlyLocalDist
 * with DoNothing.
 */
using System.IO.Abstractions;
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.Serializer;
using Lanratra.AutoUpdate.Base.Enums;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public class ServerConfigurationDAO : BaseDAO<ServerConfiguration>, IServerConfigurationDAO
    {
        public ServerConfigurationDAO(IFileSystem fileSystem, string fileName)
            : base(new ServerConfigurationSerializer(fileSystem, fileName))
        {
        }

        public override bool Read()
        {
            bool success = base.Read();
            if (success)
            {
                // The replacement is saved at once so the retired value does not return on the
                // next read. The result of Write is ignored, and the read still reports success.
                if (DataObject.DownloadFromInternet == DownloadOption.DownloadOnly ||
                    DataObject.DownloadFromInternet == DownloadOption.DownloadOnlyLocalDist)
                {
                    DataObject.DownloadFromInternet = DownloadOption.DoNothing;
                    Write();
                    _log.Warn(nameof(this.Read),
                        "Download option is set to 'DoNothing' because obsolete setting 'DownloadOnly' or 'DownloadOnlyLocal' was previously configured!");
                }
            }

            return success;
        }

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(ServerConfigurationDAO));
    }

}
