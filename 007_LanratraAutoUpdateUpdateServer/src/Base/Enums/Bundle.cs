namespace Lanratra.AutoUpdate.Base.Enums
{
    /// <summary>
    /// The installable product bundles, one per bundle manager.
    /// </summary>
    public enum Bundle
    {
        BVI,
        VMS,
        Ocularis
    }
}
