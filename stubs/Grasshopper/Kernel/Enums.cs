// Stand-in for Grasshopper (the host's SDK, not served by any registry): kernel enumerations.
namespace Grasshopper.Kernel
{
    /// <summary>How SolveInstance reads a parameter: its first item, its list, or its whole tree.</summary>
    public enum GH_ParamAccess { item, list, tree }

    /// <summary>Where a component shows on its toolbar panel (hidden ones don't).</summary>
    public enum GH_Exposure { hidden, primary, secondary, tertiary, quarternary }

    /// <summary>Message levels, from the mildest up.</summary>
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public enum GH_LoadingInstruction { Proceed, Abort }
}
