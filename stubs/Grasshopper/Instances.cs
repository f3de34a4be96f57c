// Stand-in for Grasshopper (the host's SDK, not served by any registry): the application-wide
// singletons.
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
        /// <summary>The canvas on screen; the host sets it (null when no canvas is shown).</summary>
        public static GH_Canvas ActiveCanvas { get; set; }
        public static GH_CursorServer CursorServer { get; } = new GH_CursorServer();
    }
}
