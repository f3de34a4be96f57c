// Stand-in for Grasshopper (the host's SDK, not served by any registry): Grasshopper.Kernel.Special.
namespace Grasshopper.Kernel.Special
{
    /// <summary>
    /// Marker only: the plug-in names this namespace in usings but calls none of its members, so
    /// the stand-in has nothing else to put here.
    /// </summary>
    internal static class NamespaceMarker { }
}
