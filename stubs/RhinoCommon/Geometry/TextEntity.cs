// Stand-in for RhinoCommon (the host's SDK, not served by any registry): text as geometry.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;

namespace Rhino.Geometry
{
    public enum TextJustification { BottomLeft, MiddleCenter }

    public class TextEntity : GeometryBase
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
        public string PlainText { get; set; } = "";
        /// <summary>The height of a capital letter.</summary>
        public double TextHeight { get; set; } = 1;
        public TextJustification Justification { get; set; }

        /// <summary>
        /// The glyph outlines as closed polylines: System.Drawing's outlines of the text, scaled so a
        /// capital H is TextHeight high and placed on Plane by Justification.
        /// </summary>
        public Curve[] Explode()
        {
            if (string.IsNullOrEmpty(PlainText)) return new Curve[0];
            const float em = 100;
            using (var family = new FontFamily(GenericFontFamilies.SansSerif))
            using (var path = new GraphicsPath())
            using (var capital = new GraphicsPath())
            {
                // The glyphs always come from the system's generic sans-serif face and are
                // flattened to straight segments. In RhinoCommon, the entity's own font shapes the
                // exploded curves.
                path.AddString(PlainText, family, (int)FontStyle.Regular, em, new PointF(0, 0), StringFormat.GenericTypographic);
                capital.AddString("H", family, (int)FontStyle.Regular, em, new PointF(0, 0), StringFormat.GenericTypographic);
                path.Flatten(null, 0.25f);
                if (path.PointCount == 0 || capital.PointCount == 0) return new Curve[0];
                var cap = capital.GetBounds();
                double scale = TextHeight / cap.Height;
                double baseline = cap.Bottom;
                var bounds = path.GetBounds();
                double dx = Justification == TextJustification.MiddleCenter ? -(bounds.Left + bounds.Width / 2) * scale : -bounds.Left * scale;
                double dy = Justification == TextJustification.MiddleCenter ? -TextHeight / 2 : 0;

                var curves = new List<Curve>();
                var points = path.PathPoints;
                var types = path.PathTypes;
                var figure = new List<Point3d>();
                for (int i = 0; i < points.Length; i++)
                {
                    if ((types[i] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start) figure.Clear();
                    figure.Add(Plane.PointAt((points[i].X * scale) + dx, ((baseline - points[i].Y) * scale) + dy));
                    bool last = i == points.Length - 1 || (types[i + 1] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start;
                    if (last && figure.Count > 2)
                    {
                        if (figure[0] != figure[figure.Count - 1]) figure.Add(figure[0]);
                        curves.Add(new PolylineCurve(figure));
                        figure = new List<Point3d>();
                    }
                }
                return curves.ToArray();
            }
        }

        public override bool Transform(Transform xform)
        {
            var plane = Plane;
            plane.Transform(xform);
            Plane = plane;
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Explode().SelectMany(c => c.Pts));

        public override GeometryBase Duplicate() =>
            new TextEntity { Plane = Plane, PlainText = PlainText, TextHeight = TextHeight, Justification = Justification };
    }
}
