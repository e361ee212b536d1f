using Lanratra.Analytics.Contract.DataClasses;

namespace Lanratra.Analytics.Contract.Interfaces
{
    /// <summary>
    /// Channel that can ask for the encoded frame in place of decoded bytes.
    /// </summary>
    public abstract class ExtendedActiveChannel : ActiveChannel
    {
        /// <summary>
        /// Method returns if a AnalyticsTransportFrame is needed to process or only byte[] (ProcessFrame(byte[]) is called).
        /// </summary>
        public abstract bool IsOriginalFrameNeeded { get; }

        /// <summary>
        /// If IsOriginalFrameNeeded returns true
        /// the process method of this Channel will be called regardless if the channel is enabled or disabled, but not if it is running.
        /// </summary>
        public abstract void ProcessOriginalFrame(AnalyticsTransportFrame frame);
    }

}
