/*
 * Abstraction over drawing text into a rectangle with System.Drawing font and brush types.
 */
using System.Drawing;

namespace Lanratra.Media.Contract.Interfaces
{
    public interface IGraphicsWrapper
    {
        void DrawString(string text, Font font, Brush brush, Rectangle rectangle);
    }
}
