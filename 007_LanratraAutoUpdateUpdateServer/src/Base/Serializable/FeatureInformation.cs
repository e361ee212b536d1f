/*
 * A feature's description and version, listed per product and per client.
 */
namespace Lanratra.AutoUpdate.Base.Serializable
{
    public class FeatureInformation
    {
        public string Description { get; set; }
        public string Version { get; set; }
    }
}
