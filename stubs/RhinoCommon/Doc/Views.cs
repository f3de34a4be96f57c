// Stand-in for RhinoCommon (the host's SDK, not served by any registry): the document's views.
// There is no screen here: a view is drawn only when a host makes a DisplayPipeline for it.
using System;
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>
    /// A plain top viewport of a given pixel size: model X, Y is pixel X, Size.Height - Y, one
    /// model unit to a pixel.
    /// </summary>
    public class RhinoViewport
    {
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>The size in pixels; a host sets it before drawing.</summary>
        public Size Size { get; set; }

        /// <summary>The pixel position of a model point (Z is dropped).</summary>
        public Point2d WorldToClient(Point3d worldPoint)
        {
            return new Point2d(worldPoint.X, Size.Height - worldPoint.Y);
        }
    }

    /// <summary>A view window, showing one viewport.</summary>
    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();

        public Guid ActiveViewportID => ActiveViewport.Id;
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's views: one, the active view.</summary>
    public class ViewTable
    {
        public RhinoView ActiveView { get; } = new RhinoView();

        /// <summary>
        /// Nothing is on screen here to refresh; views are drawn when a host makes a
        /// DisplayPipeline and raises DrawForeground.
        /// </summary>
        public void Redraw()
        {
        }
    }
}
