/*
 * Declares the WCF contract of the file download endpoint as HTTP GET operations whose query
 * strings map onto the method parameters by name. Two setters carry no OperationContract and so
 * stay outside the endpoint.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Lanratra.AutoUpdate.Base.Serializable;

namespace SolneDor.UpdateServer.ServiceContracts
{
    /// <summary>
    /// The "Download" endpoint: serves the published patch and update files. A download holds a slot until the
    /// client calls FinishedFile. The published lists are set in process only, by the administration service.
    /// </summary>
    [ServiceContract]
    public interface IUploadManagerContract
    {
        /// <summary>
        /// For example, DownloadUpdateFile?file=a.zip&amp;bundle=B&amp;product=P binds file to
        /// a.zip, bundleAsString to B and productAsString to P. The braces name the parameters; the
        /// text before each = is the query key.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(DownloadUpdateFile) + "?file={file}&bundle={bundleAsString}&product={productAsString}")]
        Stream DownloadUpdateFile(string file, string bundleAsString, string productAsString);

        [OperationContract]
        [WebGet(UriTemplate = nameof(DownloadPatchFile) + "?file={file}&bundle={bundleAsString}")]
        Stream DownloadPatchFile(string file, string bundleAsString);

        [OperationContract]
        [WebGet(UriTemplate = nameof(GetFile) + "?file={file}")]
        Stream GetFile(string file);

        [OperationContract]
        [WebGet(UriTemplate = nameof(GetFile64) + "?file={file}")]
        Stream GetFile64(string file);

        /// <summary>
        /// Takes no arguments, so the slot it frees must be identified from the call itself rather
        /// than from a parameter.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(FinishedFile), ResponseFormat = WebMessageFormat.Json)]
        void FinishedFile();

        /// <summary>
        /// Without OperationContract these are plain interface members and do not appear on the
        /// endpoint.
        /// </summary>
        void SetUpdateListInformation(UpdateListInformation updateListInformation);

        void SetPatchListInformation(PatchListInformation patchListInformation);

        /// <summary>
        /// Replies are JSON booleans, matching the JSON response format set for FinishedFile.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(CheckFile64) + "?file={file}", ResponseFormat = WebMessageFormat.Json)]
        bool CheckFile64(string file);

        [OperationContract]
        [WebGet(UriTemplate = nameof(CheckFile) + "?file={file}", ResponseFormat = WebMessageFormat.Json)]
        bool CheckFile(string file);
    }
}
