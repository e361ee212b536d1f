/*
 * Channel variant configured with a camera IPEndPoint and a parameterless Init, with no
 * frame-processing method.
 */
using System.Net;

namespace Lanratra.Analytics.Contract.Interfaces
{
    public abstract class PassiveChannel : Channel
    {
        public abstract IPEndPoint CameraEndpoint { get; set; }

        public abstract int Init();

    }
}
