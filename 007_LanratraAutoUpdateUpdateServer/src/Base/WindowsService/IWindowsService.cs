using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanratra.AutoUpdate.Base.WindowsService
{
    /// <summary>
    /// A program that runs as a Windows service: Start runs until the token is cancelled, Dispose stops it.
    /// </summary>
    public interface IWindowsService : IDisposable
    {
        Task Start(CancellationToken cancellationToken);
    }
}
