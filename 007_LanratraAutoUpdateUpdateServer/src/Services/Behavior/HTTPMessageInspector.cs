using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;

namespace Lanratra.AutoUpdate.UpdateServer.Services.Behavior
{
    /// <summary>
    /// Adds Access-Control-Allow-Origin: * to every reply unless a value is already set.
    /// </summary>
    public class HttpMessageInspector : IDispatchMessageInspector
    {
        private readonly string _accessControlAllowOriginHeader = @"Access-Control-Allow-Origin"; //Header needed for AUS API to allow cross-origin communication via javascript
        private readonly string _accessControlAllowOriginHeaderValue = @"*";

        #region IDispatchMessageInspector Members

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Read if message contains the HttpResponseMessageProperty from the previous service behavior.
            object httpResponseMessageObject;
            if (reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out httpResponseMessageObject))
            {
                var httpResponseMessageProperty = httpResponseMessageObject as HttpResponseMessageProperty;

                if (httpResponseMessageProperty != null)
                {
                    // An existing non-empty value is kept, so an operation can set its own origin.
                    if (string.IsNullOrEmpty(httpResponseMessageProperty.Headers[_accessControlAllowOriginHeader]))
                    {
                        // Access to all Domains
                        (httpResponseMessageProperty.Headers)[_accessControlAllowOriginHeader] = _accessControlAllowOriginHeaderValue;
                    }// else: There is already a value in the key header, do nothing
                }
            }
            else
            {   // Create a HttpResponseMessageProperty through which we will add our CORS parameters.

                // Replies without an HTTP response property get a new one, so the header is still
                // sent.
                HttpResponseMessageProperty httpResponseMessageProperty = new HttpResponseMessageProperty();

                // Needed header for API
                httpResponseMessageProperty.Headers.Add(_accessControlAllowOriginHeader, _accessControlAllowOriginHeaderValue);

                reply.Properties.Add(HttpResponseMessageProperty.Name, httpResponseMessageProperty);
            }
        }
        #endregion
    }
}
