/*
 * Endpoint behavior that attaches HttpMessageInspector on the service side; the client, binding
 * and validation hooks do nothing.
 */
using System.ServiceModel.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Web;
using System.Xml.XPath;

namespace Lanratra.AutoUpdate.UpdateServer.Services.Behavior
{
    public class HttpMessageInspectorBehavior : IEndpointBehavior
    {
        #region IEndpointBehavior Members

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Each endpoint dispatcher gets its own inspector in its message inspectors. Every reply
        /// from that endpoint therefore passes through BeforeSendReply, which adds
        /// Access-Control-Allow-Origin with the value * when that header is not already set.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            HttpMessageInspector inspector = new HttpMessageInspector();
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion
    }
}
