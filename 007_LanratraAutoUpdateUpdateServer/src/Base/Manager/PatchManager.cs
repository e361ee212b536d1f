using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Security.Cryptography;
using Lanratra.AutoUpdate.Base.Environment;
using Lanratra.AutoUpdate.Base.Serializable;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.Base.Manager
{
    /// <summary>
    /// Puts patch .zip files into their bundle's patch directory (&lt;PatchDirectory&gt;/&lt;Bundle&gt;) and lists each in
    /// the bundle's patch entry as its md5 line "&lt;md5&gt;  &lt;file name&gt;".
    /// </summary>
    public class PatchManager
    {
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(PatchManager));
        private readonly IFileSystem _fileSystem;
        private readonly IEnvironment _environment;
        private readonly List<BundleInformation> _bundleInformationList;

        public PatchManager(IFileSystem fileSystem, IEnvironment environment, List<BundleInformation> bundleInformationList)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            _bundleInformationList = bundleInformationList ?? throw new ArgumentNullException(nameof(bundleInformationList));
        }

        /// <summary>
        /// Adds the patch to the entry of the bundle whose name its file name holds, else of the first bundle given;
        /// the entry is created when the bundle has none.
        /// </summary>
        public void AddPatchInformation(PatchListInformation patchListInformation, IFileInfo patchFile)
        {
            var bundleInformation = _bundleInformationList.FirstOrDefault(b => patchFile.Name.IndexOf(b.Bundle.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                                    ?? _bundleInformationList.FirstOrDefault()
                                    ?? throw new Exception($"No bundle for patch file {patchFile.Name} found!");

            var patchInformation = patchListInformation.PatchList.FirstOrDefault(p => p.Bundle == bundleInformation.Bundle);

            if (patchInformation == null)
            {
                patchInformation = new PatchInformation { Bundle = bundleInformation.Bundle, Path = GetPatchDirectory(bundleInformation.Bundle.ToString()) };
                patchListInformation.PatchList.Add(patchInformation);
            }

            AddFileToPatchInformation(patchInformation, patchFile);
        }

        /// <summary>
        /// Moves a patch .zip and its .zip.md5 file, if any, into the patch directory of the entry's bundle and puts its md5
        /// line in Md5sum in place of an earlier line for the same name. Other files (such as the .md5 files) are skipped.
        /// </summary>
        public void AddFileToPatchInformation(PatchInformation patchInformation, IFileInfo patchFile)
        {
            if (!patchFile.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var target = _fileSystem.Path.Combine(GetPatchDirectory(patchInformation.Bundle.ToString()), patchFile.Name);

            MoveFile(patchFile.FullName, target);
            MoveFile(patchFile.FullName + ".md5", target + ".md5");

            patchInformation.Md5sum = (patchInformation.Md5sum ?? new string[0])
                .Where(line => !line.EndsWith("  " + patchFile.Name, StringComparison.OrdinalIgnoreCase))
                .Concat(new[] { GetMd5Line(_fileSystem, target) })
                .ToArray();

            _log.Info(nameof(AddFileToPatchInformation), $"Patch {target} added for bundle {patchInformation.Bundle}.");
        }

        /// <summary>
        /// The line md5sum writes for a file: "&lt;md5 in lower-case hex&gt;  &lt;file name&gt;".
        /// </summary>
        public static string GetMd5Line(IFileSystem fileSystem, string fileName)
        {
            using (var md5 = MD5.Create())
            using (var stream = fileSystem.File.OpenRead(fileName))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant() + "  " + fileSystem.Path.GetFileName(fileName);
            }
        }

        private string GetPatchDirectory(string bundle)
        {
            return _fileSystem.Directory.CreateDirectory(_fileSystem.Path.Combine(_environment.PatchDirectory, bundle)).FullName;
        }

        private void MoveFile(string source, string target)
        {
            if (!_fileSystem.File.Exists(source) || _fileSystem.Path.GetFullPath(source) == _fileSystem.Path.GetFullPath(target))
            {
                return;
            }

            if (_fileSystem.File.Exists(target))
            {
                _fileSystem.File.Delete(target);
            }

            _fileSystem.File.Move(source, target);
        }
    }
}
