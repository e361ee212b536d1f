/*
 * Export configuration covering image processors, sequences, encoder, output format, frame rate
 * and optional scaling to NewWidth by NewHeight. The file name has no setter and changes only
 * through SetExportFileName, while the sequences, encoder, format and sizes have setters.
 */
using System.Collections.Generic;
using Lanratra.Media.Contract.DataClasses;
using Lanratra.Media.Contract.Enums;

namespace Lanratra.Media.Contract.Interfaces
{
    public interface IExportSettings
    {
        List<IImageProcessor> ImageProcessors { get; }

        string ExportFileName { get; }

        List<IExportSequence> ExportSequences { get; set; }

        bool IgnoreUserRights { get; }

        bool IncludeAudio { get; }

        bool OnlyIFrames { get; }

        int ExportFps { get; }

        void SetExportFileName(string fileName);

        AviEncoder Encoder { get; set; }

        bool ScaleExport { get; set; }

        int NewWidth { get; set; }

        int NewHeight { get; set; }

        ExportFormat ExportFormat { get; set; }

        /// <summary>
        /// A native-sized integer, stored as nint, that holds the pointer for a configuration
        /// window.
        /// </summary>
        nint ConfigWindowPointer { get; set; }

        VideoDefinition VideoDefinition { get; set; }
    }
}
