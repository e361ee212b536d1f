namespace Lanratra.Media.Contract.Enums
{
    /// <summary>
    /// Values are not in declaration order and have gaps. Each member keeps its explicit number, so
    /// adding or reordering members never renumbers the others.
    /// </summary>
    public enum Codec
    {
        /// <summary>
        /// The default value.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The Undefined.
        /// </summary>
        Undefined = 13,

        /// <summary>
        /// The G711µLaw.
        /// </summary>
        G711µLaw = 1,

        /// <summary>
        /// The G726.
        /// </summary>
        G726 = 2,

        /// <summary>
        /// The AAC.
        /// </summary>
        AAC = 3,

        /// <summary>
        /// The PCM.
        /// </summary>
        PCM = 4,

        /// <summary>
        /// The G711aLaw.
        /// </summary>
        G711aLaw = 9,

        /// <summary>
        /// The MPEG4.
        /// </summary>
        MPEG4 = 5,

        /// <summary>
        /// The H264.
        /// </summary>
        H264 = 6,

        /// <summary>
        /// The H263.
        /// </summary>
        H263 = 7,

        /// <summary>
        /// The H263VCS.
        /// </summary>
        H263VCS = 8,

        /// <summary>
        /// The MJPEG.
        /// </summary>
        MJPEG = 10,

        /// <summary>
        /// The MxPEG.
        /// </summary>
        MxPEG = 11,

        /// <summary>
        /// The RTSP.
        /// </summary>
        RTSP = 12,

        /// <summary>
        /// The AVC1.
        /// </summary>
        AVC1 = 17,

        /// <summary>
        /// The H265.
        /// </summary>
        H265 = 20
    }
}
