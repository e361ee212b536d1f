using Lanratra.Media.Contract.DataClasses;
using Lanratra.Media.Contract.Enums;
using Lanratra.Media.Contract.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanratra.Export
{
    public class ExportSettings : IExportSettings
    {
        /// <summary>
        /// Fails fast on an empty sequence list, a null or empty file name, or ExportFormat.NONE. A
        /// null list throws from Any() rather than ArgumentException.
        /// </summary>
        public ExportSettings(string exportFilename, ExportFormat exportFormat, List<IExportSequence> exportSequences)
        {
            if (!exportSequences.Any())
            {
                throw new ArgumentException("No sequence configured!");
            }

            ExportSequences = exportSequences;
            // This runs before the format check, so a bad name is reported even when the format is
            // also NONE.
            SetExportFileName(exportFilename);

            if (exportFormat == ExportFormat.NONE)
            {
                throw new ArgumentException("Export format is not set appropriately!");
            }

            ExportFormat = exportFormat;
        }

        public List<IExportSequence> ExportSequences
        {
            get; set;
        }
        /// <summary>
        /// Settable only through SetExportFileName, which keeps it non-empty.
        /// </summary>
        public string ExportFileName { get; private set; }
        public bool IgnoreUserRights { get; set; }
        public bool IncludeAudio { get; set; }
        public bool OnlyIFrames { get; set; }
        public int ExportFps { get; set; }
        public AviEncoder Encoder { get; set; }
        public bool ScaleExport { get; set; }
        public int NewWidth { get; set; }
        public int NewHeight { get; set; }
        public ExportFormat ExportFormat { get; set; }
        public List<IImageProcessor> ImageProcessors { get; set; } = new List<IImageProcessor>();
        public IntPtr ConfigWindowPointer { get; set; }
        public VideoDefinition VideoDefinition { get; set; }

        public void SetExportFileName(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                // An empty name also throws ArgumentNullException, not ArgumentException.
                throw new ArgumentNullException("fileName");
            }
            ExportFileName = fileName;
        }
    }
}
