/*
 * A one-shot timer debounces requests. Each request reschedules it, and a shared first-request
 * timestamp caps how long it can wait. The callback clears the timestamp, then runs the action
 * outside the lock and logs any failure; Dispose stops further scheduling.
 */
using System;
using System.Threading;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.Base.Helper
{
    /// <summary>
    /// Runs the action delay milliseconds after the last request, but no later than maxDelay
    /// milliseconds after the first request that is still pending.
    /// </summary>
    public class DelayedExecutionWithTimer : IDelayedExecution
    {
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(DelayedExecutionWithTimer));
        private readonly Action _action;
        private readonly int _delay;
        private readonly int _maxDelay;
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private DateTime? _firstPendingRequest;
        private bool _disposed;

        public DelayedExecutionWithTimer(Action action, int delay, int maxDelay)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _delay = delay;
            _maxDelay = maxDelay;
            // Created stopped with no period, so it fires only when RequestExecution sets a due
            // time, and then only once.
            _timer = new Timer(_ => Execute(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void RequestExecution()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;

                var now = DateTime.Now;
                _firstPendingRequest = _firstPendingRequest ?? now;
                var untilMaxDelay = _maxDelay - (int)(now - _firstPendingRequest.Value).TotalMilliseconds;
                // Example with delay 500 and maxDelay 2000: a first request at t=0 is due at 500.
                // A request at t=1800 gets min(500, 200) = 200 and fires at 2000. A request past
                // the cap gets a negative value, clamped to 0, so it fires at once.
                _timer.Change(Math.Max(0, Math.Min(_delay, untilMaxDelay)), Timeout.Infinite);
            }
        }

        private void Execute()
        {
            lock (_lock)
            {
                // Cleared before the action runs, so a request made during the action starts a new
                // window instead of joining the old one.
                _firstPendingRequest = null;
            }

            try
            {
                _action();
            }
            catch (Exception ex)
            {
                _log.Error(nameof(Execute), $"Delayed execution failed! Message: {ex.Message}");
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                // Under the lock together with _disposed, so RequestExecution never calls Change
                // on a disposed timer.
                _timer.Dispose();
            }
        }
    }
}
