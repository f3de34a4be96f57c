/*
 * Reads Rhino-side metadata for one referenced object in a Grasshopper component. SolveInstance
 * resolves the input's reference id against the active Rhino document. It then outputs the
 * object's user-string keys and values as two index-aligned lists, together with the name of the
 * object's layer. A toggle button drawn by custom attributes re-runs the solve on demand, so the
 * outputs reflect the object's current attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.IO;
using System.Drawing;
using Grasshopper.Kernel.Parameters;
using CustomUI;
using MiveRix.Properties;

namespace MiveRix.SSED
{
    public class Extract_Object_Attributes : GH_Component
    {
        public Extract_Object_Attributes()
            : base("Extract Object Attributes", "Extract Attributes",
                "Extracts object attribute key–value pairs from referenced Rhino object",
                "OPlan", "Utility")
        { }

        public override void CreateAttributes()
        {
            // The toggle state is ignored: any click expires the solution and forces a fresh read
            // from the document.
            m_attributes = new ToggleUIAttributes(this, "Refresh", "Refresh", isOn =>
            {
                ExpireSolution(true);
            }, " Activate ");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Referenced geometry from Rhino", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Keys", "Key", "Attribute keys", GH_ParamAccess.list);
            pManager.AddTextParameter("Values", "Val", "Attribute values", GH_ParamAccess.list);
            pManager.AddTextParameter("Referenced Layer", "Ref", "Object's layer name", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo geomGoo = null;

            if (!DA.GetData(0, ref geomGoo))
                return;

            // Geometry that is internalised or computed has no Rhino object behind it, so the
            // component only warns and produces nothing.
            if (geomGoo == null || !geomGoo.IsReferencedGeometry)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please input referenced geometry from Rhino.");
                return;
            }

            // A null result, for example when the referenced object has been deleted, is reported
            // as an error.
            RhinoObject obj = RhinoDoc.ActiveDoc.Objects.Find(geomGoo.ReferenceID);
            if (obj == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Rhino object not found.");
                return;
            }

            var attributes = obj.Attributes.GetUserStrings();
            List<string> keys = new List<string>();
            List<string> vals = new List<string>();

            // Keys and values are filled in the same loop, so keys[i] pairs with vals[i]; an
            // object with no user strings yields two empty lists.
            foreach (string key in attributes.AllKeys)
            {
                keys.Add(key);
                vals.Add(attributes[key]);
            }

            // Get the object's layer name
            string layerName = "";
            // An index with no matching layer gives null, and the layer output then stays an empty
            // string.
            Layer layer = RhinoDoc.ActiveDoc.Layers.FindIndex(obj.Attributes.LayerIndex);
            if (layer != null)
                layerName = layer.Name;

            DA.SetDataList(0, keys);
            DA.SetDataList(1, vals);
            DA.SetData(2, layerName);
        }

        protected override Bitmap Icon
        {
            get
            {
                using (var ms = new MemoryStream(Resources.U_Extract_Object_Attributes))
                {
                    using (var original = new Bitmap(ms))
                    {
                        var resized = new Bitmap(25, 25);
                        using (var g = Graphics.FromImage(resized))
                        {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(original, 0, 0, 25, 25);
                        }
                        return resized;
                    }
                }
            }
        }


        /// <summary>
        /// Hidden exposure keeps the component out of the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("6D40467A-4E21-435E-8C0E-42D2169A4A05");
    }
}
