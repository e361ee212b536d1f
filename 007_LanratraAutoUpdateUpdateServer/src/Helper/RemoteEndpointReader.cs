using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Lanratra.AutoUpdate.UpdateServer.Helper
{
    /// <summary>
    /// Reads the caller's address from the RemoteEndpointMessageProperty of the current WCF request.
    /// </summary>
    public class RemoteEndpointReader : IRemoteEndpointReader
    {
        /// <summary>
        /// An empty string when there is no address (outside a request): callers use the value as a session key.
        /// </summary>
        public string GetIpAddress()
        {
            object property = null;
            OperationContext.Current?.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out property);
            return (property as RemoteEndpointMessageProperty)?.Address ?? string.Empty;
        }
    }
}
