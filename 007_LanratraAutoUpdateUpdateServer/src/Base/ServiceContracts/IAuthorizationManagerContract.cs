using System.ServiceModel;
using System.ServiceModel.Web;

namespace Lanratra.AutoUpdate.Base.ServiceContracts
{
    /// <summary>
    /// The "Auth" endpoint: hands out the token the other endpoints expect in the Authorization header.
    /// </summary>
    [ServiceContract]
    public interface IAuthorizationManagerContract : IBaseServiceContract
    {
        [OperationContract]
        [WebGet(UriTemplate = nameof(GetToken), ResponseFormat = WebMessageFormat.Json)]
        string GetToken();
    }
}
