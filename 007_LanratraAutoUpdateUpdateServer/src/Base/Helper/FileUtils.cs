/*
 * Thin wrapper over Path.Combine: a rooted path2 discards path1.
 */
namespace Lanratra.AutoUpdate.Base.Helper
{
    public static class FileUtils
    {
        public static string CombinePath(string path1, string path2) => System.IO.Path.Combine(path1, path2);
    }
}
