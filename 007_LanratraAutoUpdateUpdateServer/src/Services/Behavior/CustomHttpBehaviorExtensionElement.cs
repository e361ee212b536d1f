/*
 * Configuration element that lets a config file attach CustomHttpBehavior: BehaviorType names its
 * type and CreateBehavior returns a new instance on each call.
 */
using System;
using System.ServiceModel.Configuration;

namespace Lanratra.AutoUpdate.UpdateServer.Services.Behavior
{
    public class CustomHttpBehaviorExtensionElement : BehaviorExtensionElement
    {
        protected override object CreateBehavior()
        {
            return new CustomHttpBehavior();
        }

        public override Type BehaviorType
        {
            get { return typeof(CustomHttpBehavior); }
        }
    }
}
