using System.Drawing;

namespace brariZa
{
    public static class Gdi
    {
        /// <summary>
        /// The size of the text when it is wrapped to the width of the rectangle.
        /// </summary>
        public static Size MeasureString(Graphics g, string text, Rectangle rect, Font font)
        {
            return Size.Ceiling(g.MeasureString(text, font, rect.Width));
        }
    }
}
