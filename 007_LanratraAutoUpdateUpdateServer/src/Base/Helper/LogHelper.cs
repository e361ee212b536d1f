using System;
using System.IO;
using System.IO.Abstractions;
using log4net;
using log4net.Config;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.Base.Helper
{
    public class LogHelper
    {
        /// <summary>
        /// The log4net property the settings file names the log file by (%property{LogFile}).
        /// </summary>
        public const string LOG_FILE_PROPERTY = "LogFile";

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(LogHelper));
        private readonly IFileSystem _fileSystem;

        public LogHelper(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// Copies the settings file shipped next to the program into place when it is missing, then
        /// logs to logFile as it says, following later changes of it.
        /// </summary>
        public void UpdateLoggerConfigAndStartLogging(string configFile, string logFile)
        {
            if (!_fileSystem.File.Exists(configFile))
            {
                _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(configFile));
                _fileSystem.File.Copy(_fileSystem.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _fileSystem.Path.GetFileName(configFile)), configFile);
            }

            GlobalContext.Properties[LOG_FILE_PROPERTY] = logFile;
            XmlConfigurator.ConfigureAndWatch(LogManager.GetRepository(typeof(LogHelper).Assembly), new FileInfo(configFile));
            _log.Info(nameof(UpdateLoggerConfigAndStartLogging), $"Logging to {logFile} with settings from {configFile}.");
        }
    }
}
