/*
 * Mutable export record with id, name, installation, modification stamp and user list, which
 * implementers must also make cloneable.
 */
using System;
using System.Collections.Generic;

namespace Lanratra.Media.Contract.Interfaces
{
    public interface IExport : ICloneable
    {
        long ExportId { get; set; }
        string ExportName { get; set; }
        Guid InstallationId { get; set; }
        long LastModified { get; set; }
        List<string> InvolvedUsers { get; set; }
    }
}
