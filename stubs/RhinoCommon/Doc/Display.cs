// Stand-in for RhinoCommon (the host's SDK, not served by any registry): drawing a viewport on a
// System.Drawing Graphics, the static DrawForeground event, and 3D text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>
    /// Draws one viewport on a Graphics. 3D calls place model X, Y at pixel X, height - Y (see
    /// RhinoViewport); 2D calls are in pixels from the top left.
    /// </summary>
    public class DisplayPipeline
    {
        private readonly Graphics _graphics;

        /// <summary>Draws the viewport on the graphics, at the viewport's Size.</summary>
        public DisplayPipeline(Graphics graphics, RhinoViewport viewport)
        {
            _graphics = graphics;
            Viewport = viewport;
        }

        /// <summary>
        /// Draws the active viewport of the active document on the graphics, giving the viewport
        /// this size.
        /// </summary>
        public DisplayPipeline(Graphics graphics, int width, int height)
            : this(graphics, RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport)
        {
            Viewport.Size = new Size(width, height);
        }

        public RhinoViewport Viewport { get; }

        /// <summary>Raised, for every pipeline, when a host draws the foreground of a viewport.</summary>
        public static event EventHandler<DrawEventArgs> DrawForeground;

        /// <summary>Raises DrawForeground with this pipeline (the host's part).</summary>
        public void RaiseDrawForeground()
        {
            DrawForeground?.Invoke(this, new DrawEventArgs(this));
        }

        /// <summary>Fills the pixel rectangle, then outlines it (no outline when thickness is 0).</summary>
        public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor)
        {
            using (var brush = new SolidBrush(fillColor))
                _graphics.FillRectangle(brush, rectangle);
            if (thickness > 0)
            {
                using (var pen = new Pen(strokeColor, thickness))
                    _graphics.DrawRectangle(pen, rectangle);
            }
        }

        /// <summary>
        /// Writes text of the given pixel height with its top left at the pixel point, or centred
        /// on it when middleJustified.
        /// </summary>
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height, string fontface)
        {
            using (var font = MakeFont(fontface, height))
            using (var brush = new SolidBrush(color))
            {
                var at = new PointF((float)screenCoordinate.X, (float)screenCoordinate.Y);
                if (middleJustified)
                {
                    SizeF size = _graphics.MeasureString(text, font);
                    at = new PointF(at.X - size.Width / 2, at.Y - size.Height / 2);
                }
                _graphics.DrawString(text, font, brush, at);
            }
        }

        /// <summary>Fills the closed polygon through the model points, or outlines it.</summary>
        public void DrawPolygon(IEnumerable<Point3d> polygon, Color color, bool filled)
        {
            PointF[] pixels = ToPixels(polygon);
            if (pixels.Length < 2)
                return;
            if (filled)
            {
                using (var brush = new SolidBrush(color))
                    _graphics.FillPolygon(brush, pixels);
            }
            else
            {
                using (var pen = new Pen(color, 1))
                    _graphics.DrawPolygon(pen, pixels);
            }
        }

        /// <summary>Draws the open polyline through the model points.</summary>
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness)
        {
            PointF[] pixels = ToPixels(polyline);
            if (pixels.Length < 2)
                return;
            using (var pen = new Pen(color, thickness))
                _graphics.DrawLines(pen, pixels);
        }

        /// <summary>
        /// Writes the text with its lower left at the plane origin, running along the plane's X
        /// axis as seen from above; its height in model units is its height in pixels.
        /// </summary>
        public void Draw3dText(Text3d text, Color color)
        {
            Plane plane = text.TextPlane;
            Point2d origin = Viewport.WorldToClient(plane.Origin);
            // Pixel Y runs down, so the angle of the X axis is turned the other way.
            float angle = (float)(-Math.Atan2(plane.XAxis.Y, plane.XAxis.X) * 180 / Math.PI);
            using (var font = MakeFont(text.FontFace, (float)text.Height))
            using (var brush = new SolidBrush(color))
            {
                GraphicsState state = _graphics.Save();
                _graphics.TranslateTransform((float)origin.X, (float)origin.Y);
                _graphics.RotateTransform(angle);
                _graphics.DrawString(text.Text, font, brush, 0, -font.GetHeight(_graphics));
                _graphics.Restore(state);
            }
        }

        private PointF[] ToPixels(IEnumerable<Point3d> points)
        {
            return points.Select(p => Viewport.WorldToClient(p)).Select(p => new PointF((float)p.X, (float)p.Y)).ToArray();
        }

        private static Font MakeFont(string fontface, float pixelHeight)
        {
            string family = string.IsNullOrEmpty(fontface) ? FontFamily.GenericSansSerif.Name : fontface;
            return new Font(family, Math.Max(pixelHeight, 1f), GraphicsUnit.Pixel);
        }
    }

    /// <summary>The arguments of a draw event: the pipeline and the viewport it draws.</summary>
    public class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(DisplayPipeline display)
        {
            Display = display;
        }

        public DisplayPipeline Display { get; }

        public RhinoViewport Viewport => Display.Viewport;
    }

    /// <summary>Text placed on a plane in the model, of a height in model units.</summary>
    public class Text3d : IDisposable
    {
        public Text3d(string text, Plane plane, double height)
        {
            Text = text;
            TextPlane = plane;
            Height = height;
        }

        public string Text { get; set; }

        public Plane TextPlane { get; set; }

        public double Height { get; set; }

        /// <summary>The font family name; a generic sans-serif font when not set.</summary>
        public string FontFace { get; set; }

        /// <summary>Rhino frees the text's native memory here; this stand-in holds none.</summary>
        public void Dispose() { }
    }
}
