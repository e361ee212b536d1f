/*
 * Packages one encoded video frame with its size, codec, type and timestamp, holding the bytes and
 * parameter sets as ArraySegment views.
 */
using System;
using Lanratra.Analytics.Contract.Enums;

namespace Lanratra.Analytics.Contract.DataClasses
{

    public class AnalyticsTransportFrame
    {
        public int Height { get; }
        public int Width { get; }
        public Codec Codec { get;  }
        public long TimeStamp { get; }
        public byte[] TotalFrameData { get; }
        public ArraySegment<byte> FrameData { get; }
        public ArraySegment<byte> ParameterSets { get; }
        public FrameType FrameType { get; }

        public AnalyticsTransportFrame(int width, int height, FrameType frameType, long timeStamp, Codec codec, ArraySegment<byte> frameData, ArraySegment<byte> parameterSets)
        {
            // This is the whole backing array of frameData, so readers must apply FrameData's
            // offset and count; a default segment gives null here.
            TotalFrameData = frameData.Array;
            TimeStamp = timeStamp;
            Codec = codec;
            Width = width;
            Height = height;
            FrameData = frameData;
            ParameterSets = parameterSets;
            FrameType = frameType;
        }
    }
}
