// Stand-in for Grasshopper (the host's SDK, not served by any registry): the canvas fonts.
using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
    public static class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular);
        public static Font Small { get; } = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular);

        private static readonly Graphics Measure = Graphics.FromImage(new Bitmap(1, 1));

        /// <summary>The width of the text in the font, in canvas units (whole, rounded up).</summary>
        public static int StringWidth(string text, Font font)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            lock (Measure)
                return (int)Math.Ceiling(Measure.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic).Width);
        }
    }
}
