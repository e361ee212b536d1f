/*
 * Mutable pixel margins for four sides; Any reports whether at least one side is nonzero.
 */
namespace Lanratra.Media.Contract.DataClasses
{
    public struct Padding
    {
        public int Top;
        public int Bottom;
        public int Left;
        public int Right;

        public bool Any => Top != 0 || Bottom != 0 || Left != 0 || Right != 0;
    }
}
