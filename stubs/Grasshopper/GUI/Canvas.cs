// Stand-in for Grasshopper (the host's SDK, not served by any registry): the canvas, a WinForms
// control showing a document, and what attributes use to draw on it and answer the mouse.
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    /// <summary>The drawing passes, in the order the canvas draws them.</summary>
    public enum GH_CanvasChannel { Wires, Objects, Overlay }

    /// <summary>What an object does with a mouse event.</summary>
    public enum GH_ObjectResponse
    {
        /// <summary>Not handled; the canvas goes on.</summary>
        Ignore,
        /// <summary>Handled, once.</summary>
        Handled,
        /// <summary>Handled, and the following events go to this object.</summary>
        Capture,
        /// <summary>Handled, and a capture ends.</summary>
        Release
    }

    public class GH_Canvas : Control
    {
        public GH_Document Document { get; set; }

        /// <summary>The graphics the canvas draws on during Render.</summary>
        public Graphics Graphics { get; private set; }

        /// <summary>Draws every object of the document, channel by channel, on the graphics.</summary>
        public void Render(Graphics graphics)
        {
            Graphics = graphics;
            try
            {
                graphics.Clear(Color.FromArgb(212, 208, 200));
                if (Document == null) return;
                foreach (GH_CanvasChannel channel in Enum.GetValues(typeof(GH_CanvasChannel)))
                    foreach (var obj in Document.Objects)
                        obj.Attributes.RenderToCanvas(this, channel);
            }
            finally
            {
                Graphics = null;
            }
        }
    }

    public static class GH_GraphicsUtil
    {
        /// <summary>The interface zoom of the canvas; the stand-in draws at 100%.</summary>
        public static float UiScale => 1f;
    }

    public static class GH_TextRenderingConstants
    {
        /// <summary>Text centred both ways (a new format each time, as formats are mutable).</summary>
        public static StringFormat CenterCenter =>
            new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
    }
}

namespace Grasshopper.GUI
{
    using Grasshopper.GUI.Canvas;

    /// <summary>A mouse event on the canvas, in canvas coordinates.</summary>
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(MouseButtons button, PointF canvasLocation)
        {
            Button = button;
            CanvasLocation = canvasLocation;
        }

        public MouseButtons Button { get; }
        public PointF CanvasLocation { get; }
    }

    public class GH_CursorServer
    {
        /// <summary>Gives the canvas back its default cursor.</summary>
        public void ResetCursor(GH_Canvas canvas)
        {
            if (canvas != null) canvas.Cursor = Cursors.Default;
        }
    }
}
