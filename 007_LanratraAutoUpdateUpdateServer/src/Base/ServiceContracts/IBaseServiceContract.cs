using System.ServiceModel;

namespace Lanratra.AutoUpdate.Base.ServiceContracts
{
    /// <summary>
    /// Common base of the services the update server hosts; they are disposed when it stops. Dispose is no operation.
    /// It is a service contract and does not derive from IDisposable because Mono's WCF fails on a contract that derives
    /// from a non-contract interface.
    /// </summary>
    [ServiceContract]
    public interface IBaseServiceContract
    {
        void Dispose();
    }
}
