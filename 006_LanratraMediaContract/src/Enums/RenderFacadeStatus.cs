/*
 * Two-state status where OK is 0, so default values read as OK.
 */
namespace Lanratra.Media.Contract.Enums
{
    public enum RenderFacadeStatus
    {
        OK = 0,
        Error = 1
    }
}
