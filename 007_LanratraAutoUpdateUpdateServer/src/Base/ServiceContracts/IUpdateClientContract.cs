/*
 * Declares the REST operations the update agents post to. Each operation sits under a URI equal to
 * its method name through nameof, so renaming a method changes the URL agents must call. All of
 * them use POST with JSON in and out.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.Base.ServiceContracts
{
    /// <summary>
    /// The "Update" endpoint the update agents call; every operation takes the client's information as JSON body.
    /// </summary>
    [ServiceContract]
    public interface IUpdateClientContract : IBaseServiceContract
    {
        /// <summary>
        /// The answer is a single JSON boolean.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(RestartNecessary), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool RestartNecessary(ClientInformation clientInformation);

        /// <summary>
        /// Returns the whole update list, whereas UpdatesAvailable returns a single
        /// UpdateInformation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(GetUpdates), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateListInformation GetUpdates(ClientInformation clientInformation);

        /// <summary>
        /// Returns the whole patch list, whereas PatchesAvailable returns a single
        /// PatchInformation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(GetPatches), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        PatchListInformation GetPatches(ClientInformation clientInformation);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(UpdatesAvailable), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateInformation UpdatesAvailable(ClientInformation clientInformation);

        /// <summary>
        /// Same signature as UpdatesAvailable; only its URI and the implementing method tell the
        /// two apart.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(UpdatesAvailable64), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateInformation UpdatesAvailable64(ClientInformation clientInformation);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(PatchesAvailable), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        PatchInformation PatchesAvailable(ClientInformation clientInformation);

        /// <summary>
        /// Has no return value, unlike the other operations here.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(SendInformation), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SendInformation(ClientInformation clientInformation);
    }
}
