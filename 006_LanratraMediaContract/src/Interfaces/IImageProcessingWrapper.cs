/*
 * Converts between Bitmap images and raw BGR byte arrays; the reverse direction writes into a
 * caller-supplied array passed by reference.
 */
using System.Drawing;

namespace Lanratra.Media.Contract.Interfaces
{
    public interface IImageProcessingWrapper
    {
        Bitmap ConvertBgrbyteArrayToImage(byte[] bgrArray, bool flip, int width, int height);
        void ConvertBitmapToBgrByteArray(Bitmap image, ref byte[] destination);
    }
}
