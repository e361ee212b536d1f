using System;

namespace Lanratra.AutoUpdate.Base.DAO
{
    /// <summary>
    /// A data object kept in a file: Read loads it (false and defaults when the file is missing),
    /// Write stores it.
    /// </summary>
    public interface IDAO<T> : IDisposable
    {
        T DataObject { get; set; }
        bool Read();
        bool Write();
    }
}
