namespace Lanratra.AutoUpdate.Base.Environment
{
    /// <summary>
    /// The folders that downloaded and published patches and updates are kept in.
    /// </summary>
    public interface IEnvironment
    {
        string PatchDirectory { get; }
        string UpdateDirectory { get; }
    }
}
