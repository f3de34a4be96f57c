// Stand-in for RhinoCommon (the host's SDK, not served by any registry): the one Rhino document
// held in memory, with its tolerance and tables.
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    /// <summary>
    /// A Rhino document in memory. There is one active document; a host (example, tests) fills it
    /// through its tables, or replaces it with a new one.
    /// </summary>
    public class RhinoDoc
    {
        public RhinoDoc()
        {
            Layers = new LayerTable();
            Objects = new ObjectTable(this);
            Views = new ViewTable();
            DimStyles = new DimStyleTable();
        }

        /// <summary>The document the plug-in works on; a host may set a fresh one.</summary>
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        /// <summary>Model tolerance in model units.</summary>
        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public LayerTable Layers { get; }

        public ObjectTable Objects { get; }

        public ViewTable Views { get; }

        public DimStyleTable DimStyles { get; }
    }
}

namespace Rhino.DocObjects
{
    /// <summary>An annotation style; the document holds one, named "Default".</summary>
    public class DimensionStyle
    {
        public string Name { get; set; } = "Default";
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's annotation styles: only the current one is kept.</summary>
    public class DimStyleTable
    {
        public DimensionStyle Current { get; } = new DimensionStyle();
    }
}
