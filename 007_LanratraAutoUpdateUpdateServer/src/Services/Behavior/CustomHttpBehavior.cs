/*
 * Web HTTP behavior whose only change is to give every operation a CustomQueryStringConverter, so
 * query string values can bind to integer lists.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Lanratra.AutoUpdate.UpdateServer.Services.Behavior
{
    public class CustomHttpBehavior : WebHttpBehavior
    {
        protected override QueryStringConverter GetQueryStringConverter(OperationDescription operationDescription)
        {
            return new CustomQueryStringConverter();
        }
    }
}
