/*
 * Read-only span with start, stop and the duration between them.
 */
namespace Lanratra.Media.Contract.Interfaces
{
    public interface IExportRange
    {
        long Start { get; }
        long Stop { get; }
        long Duration { get; }
    }
}
