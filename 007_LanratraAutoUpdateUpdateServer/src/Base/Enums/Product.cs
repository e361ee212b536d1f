namespace Lanratra.AutoUpdate.Base.Enums
{
    /// <summary>
    /// The products a bundle consists of.
    /// </summary>
    public enum Product
    {
        VMSClient,
        VMSServer,
        BVIClient,
        BVIServer,
        OcularisClient,
        OcularisServer
    }
}
