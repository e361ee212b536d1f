/*
 * States a channel reports, covering signal and view quality and start or stop transitions.
 */
namespace Lanratra.Analytics.Contract.Enums
{
    public enum ChannelState
    {
        BAD_SIGNAL,
        UNKNOWN_VIEW,
        GOOD_VIEW,
        INVALID_VIEW,
        SEARCHING_FOR_VIEW,
        UNKNOWN_STATE,
        STARTING_CHANNEL,
        STOPPING_CHANNEL
    }

}
