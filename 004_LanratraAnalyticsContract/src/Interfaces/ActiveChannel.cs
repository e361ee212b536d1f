using Lanratra.Analytics.Contract.DataClasses;

namespace Lanratra.Analytics.Contract.Interfaces
{
    /// <summary>
    /// Base for channels the framework pushes frames into; Init must run before ProcessFrame, and
    /// frames are expected to match the size given to Init.
    /// </summary>
    public abstract class ActiveChannel : Channel
    {
        //
        // Summary:
        //     Initializes the Channel and the Channel.
        //     Fills all members of the base class.
        //
        // Parameters:
        //   numberOfColors:
        //     The number of colors used for the generated gray scale image.
        public abstract int Init(int width, int height, int numberOfColors);

        //
        // Summary:
        //     Method that is called by the framework when a new frame is available.
        public abstract void ProcessFrame(byte[] frame, long timeStamp);
    }


}
