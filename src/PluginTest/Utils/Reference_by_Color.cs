/*
 * Collects geometry from every object in the active Rhino document whose displayed color is close
 * to one of the supplied target colors. Each object is compared with the targets in input order,
 * and the first target within tolerance on all of red, green and blue claims it. Matching geometry
 * goes into a branch numbered by that target's index, and the same index is added to a flat list
 * for each match. A toggle on the component forces a recompute, so the scan reflects the
 * document's current objects.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PluginTest.Utils
{
    public class Reference_by_Color : GH_Component
    {
        public Reference_by_Color()
          : base("Reference by Color", "Ref Color",
              "Reference Rhino object by its color",
              "OPlan", "Utility")
        {
        }

        public override void CreateAttributes()
        {
            // Clicking the toggle expires the solution, which reruns SolveInstance and rescans the
            // document.
            m_attributes = new CustomUI.ToggleUIAttributes(this, "Refresh", "Refresh", isOn =>
            {
                ExpireSolution(true);
            }, " Activate ");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Color", "C", "Target color to match", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Color matching tolerance", GH_ParamAccess.item, 10.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Obj", "Objects from matching color", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Color Index", "Idx", "Index of matching color", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputColors = new List<Color>();
            double tolerance = 10.0;

            // Fixed at true, so GetObjectDisplayColor always returns the drawn color, which takes
            // layer color into account.
            bool respectLayerColors = true;

            if (!DA.GetDataList(0, inputColors)) return;
            if (!DA.GetData(1, ref tolerance)) return;

            if (inputColors.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No colors provided");
                return;
            }

            var objects = RhinoDoc.ActiveDoc.Objects;
            Grasshopper.DataTree<Rhino.Geometry.GeometryBase> resultTree = new Grasshopper.DataTree<Rhino.Geometry.GeometryBase>();
            List<int> colorIndexList = new List<int>();

            foreach (var obj in objects)
            {
                Color objColor = GetObjectDisplayColor(obj, respectLayerColors);

                for (int i = 0; i < inputColors.Count; i++)
                {
                    var path = new Grasshopper.Kernel.Data.GH_Path(i);

                    // The tolerance is truncated to an int, so 10.7 behaves like 10.
                    if (ColorSimilar(objColor, inputColors[i], (int)tolerance))
                    {
                        resultTree.Add(obj.Geometry, path);
                        // The list gets one entry per matched object, in document enumeration
                        // order, not grouped by branch.
                        colorIndexList.Add(i);
                        // Stopping at the first match puts each object into at most one branch,
                        // favoring earlier colors in the input list.
                        break;
                    }
                }
            }

            DA.SetDataTree(0, resultTree);
            DA.SetDataList(1, colorIndexList);
        }

        private Color GetObjectDisplayColor(Rhino.DocObjects.RhinoObject obj, bool respectLayerColors)
        {
            // If layer colors are not to be respected, just return the object color
            if (respectLayerColors)
            {
                return obj.Attributes.DrawColor(RhinoDoc.ActiveDoc);
            }
            return obj.Attributes.ObjectColor;
        }

        /// <summary>
        /// Compares each channel on its own and ignores alpha; e.g. (200,100,50) vs (205,95,60)
        /// matches at tolerance 10 but fails at 9 because blue differs by 10.
        /// </summary>
        private bool ColorSimilar(Color a, Color b, int tolerance)
        {
            return Math.Abs(a.R - b.R) <= tolerance &&
                   Math.Abs(a.G - b.G) <= tolerance &&
                   Math.Abs(a.B - b.B) <= tolerance;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Using a 'using' block to automatically dispose of the resources after usage
                using (var memoryStream = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Reference_by_Color))
                {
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

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// The identifier must stay fixed so saved definitions resolve this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("78715AA6-3715-4951-83FD-DBDD55C64315"); }
        }
    }
}
