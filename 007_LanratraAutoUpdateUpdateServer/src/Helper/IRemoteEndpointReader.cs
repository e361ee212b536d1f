namespace Lanratra.AutoUpdate.UpdateServer.Helper
{
    public interface IRemoteEndpointReader
    {
        /// <summary>
        /// The IP address of the caller of the current request; empty when it is not known.
        /// </summary>
        string GetIpAddress();
    }
}
