namespace Lanratra.AutoUpdate.Base.Enums
{
    /// <summary>
    /// The state an update agent reports for its machine.
    /// </summary>
    public enum CurrentClientState
    {
        Unknown,
        ReadyForMaintenance,
        Downloading,
        Installing
    }
}
