/*
 * A sequence identified by a read-only GUID, with a settable camera.
 */
using System;

namespace Lanratra.Media.Contract.Interfaces
{
    public interface IUniqueSequence
    {
        Guid SequenceId { get; }
        ICameraIdentifier Camera { get; set; }
    }
}
