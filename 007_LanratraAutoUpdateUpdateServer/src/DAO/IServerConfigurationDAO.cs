/*
 * Gives typed access to the ServerConfiguration object through the generic IDAO contract.
 */
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public interface IServerConfigurationDAO : IDAO<ServerConfiguration>
    {
    }
}
