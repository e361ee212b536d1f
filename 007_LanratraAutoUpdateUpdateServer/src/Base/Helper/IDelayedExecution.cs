using System;

namespace Lanratra.AutoUpdate.Base.Helper
{
    /// <summary>
    /// Runs an action once after a burst of requests.
    /// </summary>
    public interface IDelayedExecution : IDisposable
    {
        void RequestExecution();
    }
}
