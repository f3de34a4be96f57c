// Stand-in for RhinoCommon (the host's SDK, not served by any registry): the host's main window
// for Eto forms. There is no Rhino window and no Eto platform here, so an Eto window (such as the
// plug-in's SpaceAllocationWindow) cannot be made; its constructor throws.
namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        /// <summary>Always null: this host has no main window to own a form.</summary>
        public static Eto.Forms.Window MainWindow => null;
    }
}
