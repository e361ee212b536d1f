/*
 * Loads and saves one data object as XML through an injectable file system. Read sets DataObject
 * from the file. If the file is absent or cannot be parsed, Read sets DataObject from
 * CreateDefault instead, and its bool result tells which case happened. Write serializes the
 * current DataObject and creates the target folder first. Subclasses fix the type and may override
 * CreateDefault.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Xml.Serialization;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.Base.Serializer
{
    /// <summary>
    /// Keeps one data object and reads it from, or writes it to, an XML file. A missing or unreadable
    /// file gives the defaults and false.
    /// </summary>
    public class BaseSerializer<T> where T : class, new()
    {
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(BaseSerializer<T>));
        /// <summary>
        /// Built once per instance for typeof(T); XmlSerializer itself needs the public
        /// parameterless constructor that the new() constraint guarantees.
        /// </summary>
        private readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(T));
        private readonly IFileSystem _fileSystem;

        public BaseSerializer(IFileSystem fileSystem, string fileName)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
        }

        public string FileName { get; }

        /// <summary>
        /// Null until Read runs or a caller assigns it.
        /// </summary>
        public T DataObject { get; set; }

        protected virtual T CreateDefault() => new T();

        public bool Read()
        {
            try
            {
                if (_fileSystem.File.Exists(FileName))
                {
                    // The whole text is read first, so the file is already closed while parsing
                    // runs.
                    using (var reader = new StringReader(_fileSystem.File.ReadAllText(FileName)))
                    {
                        DataObject = (T)_xmlSerializer.Deserialize(reader);
                    }

                    return true;
                }

                _log.Info(nameof(Read), $"File {FileName} not found, using defaults.");
            }
            catch (Exception ex)
            {
                _log.Error(nameof(Read), $"Reading {FileName} failed, using defaults. Message: {ex.Message}");
            }

            // Reached both for a missing file and after a read or parse exception, so a broken
            // file is replaced only in memory and stays on disk until Write.
            DataObject = CreateDefault();
            return false;
        }

        public bool Write()
        {
            try
            {
                // GetFullPath comes first because a bare name such as "settings.xml" would
                // otherwise give an empty directory name.
                _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(_fileSystem.Path.GetFullPath(FileName)));
                using (var stream = new MemoryStream())
                {
                    // Serializing into memory first means a serializer exception leaves the
                    // existing file untouched.
                    _xmlSerializer.Serialize(stream, DataObject);
                    _fileSystem.File.WriteAllBytes(FileName, stream.ToArray());
                }

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(Write), $"Writing {FileName} failed. Message: {ex.Message}");
                return false;
            }
        }
    }
}
