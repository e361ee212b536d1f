using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Environment;
using Lanratra.AutoUpdate.Base.Serializable;
using Microsoft.Win32;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.Base.Manager
{
    /// <summary>
    /// Reads an installed bundle where its installer records it: HKEY_LOCAL_MACHINE\SOFTWARE\Lanratra\Bundles\&lt;Bundle&gt;
    /// with the values Version and Description, one subkey per product named as the Product it is (Version, Description)
    /// and below a product one subkey per feature (Version, Description).
    /// </summary>
    public abstract class BaseBundleManager : IBundleManager
    {
        public const string REGISTRY_KEY = @"SOFTWARE\Lanratra\Bundles";

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(BaseBundleManager));
        private readonly IFileSystem _fileSystem;
        private readonly IEnvironment _environment;

        protected BaseBundleManager(IFileSystem fileSystem, IEnvironment environment, Bundle bundle, bool isMainBundle)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            Bundle = bundle;
            IsMainBundle = isMainBundle;
        }

        public Bundle Bundle { get; }

        public bool IsMainBundle { get; }

        /// <summary>
        /// A bundle's patch and update files carry its name, e.g. VMS_7.3.1_Patch1.zip or VMSClient_7.3.1.zip.
        /// </summary>
        public List<string> ValidFiles => new List<string> { Bundle.ToString() };

        public BundleInformation GetInstalledBundleInformation()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY + @"\" + Bundle))
            {
                if (key == null)
                {
                    return null;
                }

                return new BundleInformation
                {
                    Bundle = Bundle,
                    Version = key.GetValue("Version") as string,
                    Description = key.GetValue("Description") as string ?? Bundle.ToString(),
                    // Names are matched ignoring case: Mono's registry gives key names in lower case.
                    ProductInformationList = key.GetSubKeyNames()
                        .Where(name => Enum.TryParse(name, true, out Product _))
                        .Select(name => ReadProduct(key, name))
                        .ToList()
                };
            }
        }

        private static ProductInformation ReadProduct(RegistryKey bundleKey, string name)
        {
            using (var key = bundleKey.OpenSubKey(name))
            {
                return new ProductInformation
                {
                    Product = (Product)Enum.Parse(typeof(Product), name, true),
                    Version = key.GetValue("Version") as string,
                    Description = key.GetValue("Description") as string ?? name,
                    FeatureInformationList = key.GetSubKeyNames().Select(feature =>
                    {
                        using (var featureKey = key.OpenSubKey(feature))
                        {
                            return new FeatureInformation { Description = featureKey.GetValue("Description") as string ?? feature, Version = featureKey.GetValue("Version") as string };
                        }
                    }).ToList()
                };
            }
        }

        /// <summary>
        /// &lt;PatchDirectory&gt;/&lt;Bundle&gt;, created when missing.
        /// </summary>
        public IDirectoryInfo GetPatchDirectoryInfo()
        {
            return _fileSystem.Directory.CreateDirectory(_fileSystem.Path.Combine(_environment.PatchDirectory, Bundle.ToString()));
        }

        /// <summary>
        /// &lt;UpdateDirectory&gt;/&lt;Bundle&gt;, created when missing.
        /// </summary>
        public IDirectoryInfo GetUpdateDirectoryInfo()
        {
            return _fileSystem.Directory.CreateDirectory(_fileSystem.Path.Combine(_environment.UpdateDirectory, Bundle.ToString()));
        }

        /// <summary>
        /// The product and version an update's file name gives, e.g. VMSClient_7.3.1.zip gives VMSClient and 7.3.1; null
        /// and "" where it names none. The longest product name wins, so VMSClientTools would not be read as VMSClient.
        /// </summary>
        public static (Product? Product, string Version) ReadUpdateName(string fileName)
        {
            var product = Enum.GetValues(typeof(Product)).Cast<Product>()
                .Where(p => fileName.IndexOf(p.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(p => p.ToString().Length)
                .Select(p => (Product?)p)
                .FirstOrDefault();
            return (product, Regex.Match(fileName, @"\d+(\.\d+){1,3}").Value);
        }

        /// <summary>
        /// Unpacks each update .zip into the folder beside it that is named as the .zip without ".zip" (an existing folder is
        /// reused unless deleteAlreadyExtractedFolders) and lists it with the product and version its name gives, e.g.
        /// VMSClient_7.3.1.zip gives VMSClient 7.3.1, and the md5 lines of the folder's files. Other files are skipped.
        /// </summary>
        public UpdateListInformation GetUpdateListInformationFromFiles(List<IFileInfo> files, bool deleteAlreadyExtractedFolders)
        {
            var updateListInformation = new UpdateListInformation();

            foreach (var file in files.Where(f => f.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase)))
            {
                var (product, version) = ReadUpdateName(file.Name);

                if (product == null || version.Length == 0)
                {
                    _log.Warn(nameof(GetUpdateListInformationFromFiles), $"Update file {file.Name} names no product or version of bundle {Bundle}, it is skipped!");
                    continue;
                }

                var folder = _fileSystem.Path.ChangeExtension(file.FullName, null);

                if (deleteAlreadyExtractedFolders && _fileSystem.Directory.Exists(folder))
                {
                    _fileSystem.Directory.Delete(folder, true);
                }

                if (!_fileSystem.Directory.Exists(folder))
                {
                    _log.Info(nameof(GetUpdateListInformationFromFiles), $"Extracting {file.FullName} to {folder}...");
                    ZipFile.ExtractToDirectory(file.FullName, folder);
                }

                updateListInformation.UpdateList.Add(new UpdateInformation
                {
                    Bundle = Bundle,
                    Product = product.Value,
                    Version = version,
                    Available = true,
                    Path = folder,
                    Md5sum = _fileSystem.Directory.GetFiles(folder).Select(f => PatchManager.GetMd5Line(_fileSystem, f)).ToArray()
                });
            }

            return updateListInformation;
        }
    }
}
