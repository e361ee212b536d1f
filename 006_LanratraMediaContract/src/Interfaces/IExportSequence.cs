using System.Collections.Generic;
using Lanratra.Media.Contract.DataClasses;

namespace Lanratra.Media.Contract.Interfaces
{
    /// <summary>
    /// A unit of export for one camera, carrying its own stream definitions and image processors.
    /// </summary>
    public interface IExportSequence : IUniqueSequence
    {
        /// <summary>
        /// The UTC time in milliseconds since epoch of the requested first record for the given camera principals.
        /// </summary>
        long StartTime { get; set; }

        /// <summary>
        /// The measured UTC time of the last visited record that is relevant for the given camera principals in milliseconds since epoch.
        /// This value can not be smaller than the given start time!
        /// </summary>
        long StopTime { get; set; }


        VideoDefinition VideoDefinition { get; set; }

        AudioDefinition AudioDefinition { get; set; }

        /// <summary>
        /// No setter, so implementations derive it.
        /// </summary>
        long Duration { get; }

        bool SuppressPrivacyMask { get; set; }

        List<IImageProcessor> ImageProcessors { get; }

        /// <summary>
        /// Returns a sequence narrowed to exportRange, so a long export can be cut into parts.
        /// </summary>
        IExportSequence Split(IExportRange exportRange);
    }
}
