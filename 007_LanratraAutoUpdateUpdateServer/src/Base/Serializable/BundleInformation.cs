/*
 * Describes one installed bundle with its version and products; clients report lists of these, and
 * PatchManager matches its Bundle value against patch file names.
 */
using System.Collections.Generic;
using Lanratra.AutoUpdate.Base.Enums;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    public class BundleInformation
    {
        public Bundle Bundle { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public List<ProductInformation> ProductInformationList { get; set; } = new List<ProductInformation>();
    }
}
