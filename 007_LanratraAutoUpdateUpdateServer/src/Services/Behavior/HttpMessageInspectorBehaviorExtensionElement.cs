/*
 * Configuration element that lets a config file attach HttpMessageInspectorBehavior to endpoints;
 * BehaviorType reports that type and CreateBehavior returns a new instance on each call.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Lanratra.AutoUpdate.UpdateServer.Services.Behavior
{
    public class HttpMessageInspectorBehaviorExtensionElement : BehaviorExtensionElement
    {
        #region BehaviorExtensionElement Members

        public override Type BehaviorType
        {
            get { return typeof(HttpMessageInspectorBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new HttpMessageInspectorBehavior();
        }

        #endregion
    }
}
