using System;
using System.Linq;

namespace Lanratra.AutoUpdate.Base.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Appends path segments: ftp://host/a combined with "b", "c.zip" gives ftp://host/a/b/c.zip.
        /// </summary>
        public static Uri Combine(this Uri uri, params string[] segments)
        {
            return new Uri(string.Join("/", new[] { uri.AbsoluteUri.TrimEnd('/') }.Concat(segments.Select(s => s.Trim('/')))));
        }
    }
}
