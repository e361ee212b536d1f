/*
 * Video output description whose output size swaps sample width and height when Rotate is set, so
 * 640x480 becomes 480x640.
 */
using Lanratra.Media.Contract.Enums;

namespace Lanratra.Media.Contract.DataClasses
{
    public class VideoDefinition
    {
        public short OutputWidth => Rotate ? SampleHeight : SampleWidth;
        public short OutputHeight => Rotate ? SampleWidth : SampleHeight;
        public short SampleWidth;
        public short SampleHeight;
        public bool Rotate;
        public Codec VideoCodec;
        public Padding Padding;
    }
}
