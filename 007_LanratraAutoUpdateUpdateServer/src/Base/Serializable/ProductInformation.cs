/*
 * One product within a bundle, with its description, version and features; BundleInformation keeps
 * these in its ProductInformationList.
 */
using System.Collections.Generic;
using Lanratra.AutoUpdate.Base.Enums;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    public class ProductInformation
    {
        public Product Product { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public List<FeatureInformation> FeatureInformationList { get; set; } = new List<FeatureInformation>();
    }
}
