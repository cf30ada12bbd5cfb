/*
 * Exposes the current screen's width and height as double values.
 */
namespace LorsaLio.Controls
{
    public interface IScreenSize
    {
        double Width { get; }
        double Height { get; }
    }
}
