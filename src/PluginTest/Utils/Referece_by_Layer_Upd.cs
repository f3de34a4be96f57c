using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Grasshopper.Kernel.Special;
using MiveRix.CustomUI;

namespace PluginTest.Utils
{
    /// <summary>
    /// Grasshopper component that outputs Rhino objects from a named layer as four parallel trees
    /// that always share the same branch paths.
    /// </summary>
    public class Referece_by_Layer_Upd : GH_Component
    {
        public Referece_by_Layer_Upd()
          : base("Referece by Layer", "Ref Layer",
              "Reference Rhino objects by layer. Toggles: Sublayers - include child layers; Remap - renumber output branches to sequential {0},{1},{2},...",
              "OPlan", "Utility")
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new DualToggleUIAttributes(this, "Sublayers ON", "Sublayers OFF", "Remap ON", "Remap OFF", (toggle1, toggle2) =>
            {
                // Either toggle changes which layers are read or how branches are numbered, so the
                // solution is expired and recomputed at once.
                ExpireSolution(true);
            }, " Controls ");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Input Layer", "L", "Layer name to query", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geo", "Geometry from layers, one branch per layer (branch numbering depends on the Remap toggle)", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Object IDs", "Guid", "Object IDs from Rhino - feed this into Edit/Extract Object Attributes, not the Geometry output", GH_ParamAccess.tree);
            pManager.AddTextParameter("Layer Paths", "LPath", "Full layer path per branch", GH_ParamAccess.tree);
            pManager.AddTextParameter("Layer Name", "LName", "Child layer name only, without its parent path", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The toggle states live on the custom attributes, so the component cannot solve
            // without them.
            var attr = m_attributes as DualToggleUIAttributes;
            if (attr == null)
            {
                // Optional: add a message for debugging if attributes are null
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Component not initialized");
                return;
            }

            string inputLayerName = string.Empty;

            if (!DA.GetData(0, ref inputLayerName))
                return;

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            // Lookup is by the name the user typed, and an unmatched name stops the solve with an
            // error and no output.
            Rhino.DocObjects.Layer baseLayer = doc.Layers.FindName(inputLayerName);

            if (baseLayer == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Layer '" + inputLayerName + "' not found.");
                return;
            }

            // Collect all relevant layers (base + child layers if enabled)
            List<Rhino.DocObjects.Layer> layersToProcess = new List<Rhino.DocObjects.Layer> { baseLayer };
            // Sublayers ON adds every descendant, depth first, after the base layer.
            if (attr.IsToggle1On)
            {
                layersToProcess.AddRange(GetAllChildLayers(baseLayer, doc));
            }

            // Create the trees to store GUIDs, GeometryBase and Layer Path per layer
            DataTree<Guid> dataGuids = new DataTree<Guid>();
            DataTree<string> dataFullPath = new DataTree<string>(); // Add tree for Layer Path
            DataTree<string> dataName = new DataTree<string>(); // Add tree for child Layer Path
            DataTree<GeometryBase> geometryTree = new DataTree<GeometryBase>(); // Using DataTree for geometries

            foreach (var layer in layersToProcess)
            {
                // The path is computed before the object loop, so all four trees put a given
                // layer's items under the same branch.
                GH_Path path = CreateLayerPath(layer); // Create the GH_Path for the layer

                var objs = doc.Objects.FindByLayer(layer);
                if (objs != null)
                {
                    foreach (var obj in objs)
                    {
                        // Objects without geometry are skipped in all four trees together, keeping
                        // item counts per branch equal.
                        if (obj != null && obj.Geometry != null)
                        {
                            dataGuids.Add(obj.Id, path);  // Store the Guid in the correct layer-specific path
                            // The path and name are repeated once per object so each branch lines
                            // up item for item with the geometry and ids.
                            dataFullPath.Add(layer.FullPath, path);  // Store the Full Layer Path in the correct layer-specific path
                            dataName.Add(layer.Name, path);  // Store the Layer Path in the correct layer-specific path
                            geometryTree.Add(obj.Geometry, path);  // Store GeometryBase in the DataTree
                        }
                    }
                }
            }

            // When Remap is on, renumber every output tree to sequential {0},{1},{2}...
            // so only layers that actually produced geometry get a branch.
            if (attr.IsToggle2On)
            {
                // All four trees must be renumbered together; renumbering only some would break
                // the branch correspondence between outputs.
                geometryTree.RenumberPaths();
                dataGuids.RenumberPaths();
                dataFullPath.RenumberPaths();
                dataName.RenumberPaths();
            }

            // Set the data in the output parameters
            DA.SetDataTree(0, geometryTree); // Output GeometryBase list (index 0)
            DA.SetDataTree(1, dataGuids); // Output GUIDs (index 1)
            DA.SetDataTree(2, dataFullPath); // Output Layer Paths (index 2)
            DA.SetDataTree(3, dataName); // Output Layer Names (index 3)
        }


        /// <summary>
        /// Returns every descendant of the parent in depth-first order, each child followed by its
        /// own subtree.
        /// </summary>
        private List<Rhino.DocObjects.Layer> GetAllChildLayers(Rhino.DocObjects.Layer parentLayer, RhinoDoc doc)
        {
            List<Rhino.DocObjects.Layer> childLayers = new List<Rhino.DocObjects.Layer>();

            foreach (var layer in doc.Layers)
            {
                // Every recursion level scans the whole layer table, so cost grows with layer
                // count times hierarchy size.
                if (layer.ParentLayerId == parentLayer.Id)
                {
                    childLayers.Add(layer);
                    childLayers.AddRange(GetAllChildLayers(layer, doc)); // Recursive call for nested layers
                }
            }

            return childLayers;
        }

        /// <summary>
        /// Builds a branch path from the layer's sibling position at each level, root first; a
        /// layer third among top-level siblings whose child is first among its siblings gives
        /// {2;0}.
        /// </summary>
        private GH_Path CreateLayerPath(Rhino.DocObjects.Layer layer)
        {
            List<int> layerIndices = new List<int>();

            // If the layer doesn't have a parent, it's a top-level layer, so its path is just its index
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            while (layer != null)
            {
                // Get the index of the current layer in relation to its siblings at its own level
                var layerIndex = doc.Layers
                    .Where(l => l.ParentLayerId == layer.ParentLayerId)
                    .ToList()
                    .FindIndex(l => l.Id == layer.Id);

                // A negative index means the layer was not found among its siblings, and that
                // level is left out of the path.
                if (layerIndex >= 0)
                {
                    // Insert the index for this layer at the beginning of the list (to ensure correct order)
                    layerIndices.Insert(0, layerIndex);
                }

                // Move up to the parent layer for the next iteration
                layer = doc.Layers.FindId(layer.ParentLayerId);
            }

            // Return the GH_Path with the hierarchical structure of layer indices
            return new GH_Path(layerIndices.ToArray());
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Using a 'using' block to automatically dispose of the resources after usage
                using (var memoryStream = new MemoryStream(MiveRix.Properties.Resources.U_Reference_by_Layer))
                {
                    // The source bitmap is released after drawing, but the resized copy is
                    // returned undisposed because the caller draws it.
                    using (var originalIcon = new Bitmap(memoryStream))
                    {
                        // Create a new bitmap for resizing
                        var resizedIcon = new Bitmap(25, 25);

                        // Use Graphics to resize the image
                        using (Graphics g = Graphics.FromImage(resizedIcon))
                        {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(originalIcon, 0, 0, 25, 25); // Resize the image
                        }

                        return resizedIcon;
                    }
                }
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("887E18A7-D448-457B-B583-E370920D389C"); }
        }
    }
}
