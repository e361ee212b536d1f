using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Lanratra.AutoUpdate.Base.WindowsService
{
    /// <summary>
    /// Runs an IWindowsService under the service control manager (mono-service under Mono).
    /// </summary>
    public class WindowsServiceWrapper : ServiceBase
    {
        private readonly IWindowsService _service;
        private CancellationTokenSource _cancellationTokenSource;
        private Task _task;

        public WindowsServiceWrapper(IWindowsService service)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            ServiceName = "Lanratra.AutoUpdate.UpdateServer";
        }

        protected override void OnStart(string[] args)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // Start returns only when stopped, so it runs in the background and OnStart returns at once.
            _task = Task.Run(() => _service.Start(_cancellationTokenSource.Token));
        }

        protected override void OnStop()
        {
            _cancellationTokenSource?.Cancel();
            // Start's own clean-up (the download scheduler writing its files) ends before the service is disposed.
            _task?.Wait(TimeSpan.FromSeconds(30));
            _service.Dispose();
        }
    }
}
