/*
 * Encoders selectable for AVI export; each member's Description attribute holds a display name,
 * readable through System.ComponentModel, and NONE has an empty description.
 */
using System.ComponentModel;

namespace Lanratra.Media.Contract.Enums
{
    public enum AviEncoder
    {
        [Description("")] NONE,
        [Description("DV Video Encoder")] DV_ENCODER,
        [Description("Xvid MPEG-4 Codec")] XVID_ENCODER,
        [Description("MJPEG Compressor")] MJPEG_COMPRESSOR,
        [Description("Cinepak Codec by Radius")] CINEPAK,
        [Description("Microsoft Video 1")] MICROSOFT_V1,
        [Description("ffdshow Video Codec")] FFD_SHOW,
        [Description("Lanratra Encoder")] LANRATRA_ENCODER,
        [Description("Uncompressed")] UNCOMPRESSED
    }
}
