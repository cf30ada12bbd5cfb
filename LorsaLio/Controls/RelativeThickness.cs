/*
 * Holds a Thickness computed once, at construction, from screen fractions via
 * RelativeControlHelper; the one- and two-value forms repeat values like Thickness does,
 * horizontal before vertical.
 */
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class RelativeThickness
    {
        public RelativeThickness(double uniformThickness) :
            this(uniformThickness, uniformThickness, uniformThickness, uniformThickness)
        {
        }

        public RelativeThickness(double horizontalSize, double verticalSize) :
            this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public RelativeThickness(double left, double top, double right, double bottom)
        {
            Thickness = RelativeControlHelper.GenerateThickness(left, top, right, bottom);
        }

        public Thickness Thickness { get; }
    }
}
