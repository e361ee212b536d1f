/*
 * Per-frame image step: ProcessImage edits a raw frame buffer passed by ref, given its size,
 * stride and time, and GetPaddingForFrame reports margins needed for that frame.
 */
using System;
using Lanratra.Media.Contract.DataClasses;

namespace Lanratra.Media.Contract.Interfaces
{
    public interface IImageProcessor
    {
        bool ApplyOnCanvas { get; }

        void ProcessImage(IUniqueSequence currentExportSequence, ref byte[] tempSample, int length, int width,
            int height, int videoStride, DateTime frameTime);

        Padding GetPaddingForFrame(IUniqueSequence currentExportSequence, int width, int height, DateTime frameTime);
    }
}
