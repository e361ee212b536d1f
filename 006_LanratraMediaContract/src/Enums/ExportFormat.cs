/*
 * Export container formats; each Description attribute holds a lowercase format name, empty for
 * NONE.
 */
using System.ComponentModel;

namespace Lanratra.Media.Contract.Enums
{
    public enum ExportFormat
    {
        [Description("")]NONE,
        [Description("avi")] AVI,
        [Description("jpeg")] JPEG,
        [Description("mxg")] MXG,
        [Description("ogg")] OGG,
    }
}
