/*
 * Plain value type carrying the audio codec, bitrate and sample rate for an export.
 */
using Lanratra.Media.Contract.Enums;

namespace Lanratra.Media.Contract.DataClasses
{
    public struct AudioDefinition
    {
        public Codec AudioCodec;
        public short Bitrate;
        public int SampleRate;
    }
}
