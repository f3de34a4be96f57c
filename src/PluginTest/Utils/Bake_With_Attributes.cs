/*
 * Bakes a list of Grasshopper geometry into the active Rhino document, but only on a solve started
 * by the component's button, and gives every baked object the same user-text key/value pairs. A
 * click calls FunctionToRunOnClick, which expires the solution so that SolveInstance runs again.
 * SolveInstance then checks the button's WasClicked flag, clears it with ResetClick, validates the
 * inputs, adds each object, and reports the new IDs and a count. Any solve not started by a click
 * only writes a prompt to Status.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using CustomUI;
using MiveRix.Properties;
using System.IO;
using System.Drawing;
using Rhino.DocObjects;

namespace PluginTest.Utils
{
    public class Bake_With_Attributes : GH_Component
    {
        public Bake_With_Attributes()
          : base("Bake with Attributes", "Bake Attrs",
              "Bakes GH geometry into the Rhino document with user-text attributes",
              "OPlan", "Utility")
        {
        }

        /// <summary>
        /// Replaces the default attributes with the button attributes that SolveInstance later
        /// casts m_attributes back to. Without this override that cast fails on every solve.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new ButtonUIAttributes(this, "Bake", FunctionToRunOnClick, "Activate");
        }

        /// <summary>
        /// This is handed to ButtonUIAttributes. Expiring with true recomputes at once, so
        /// SolveInstance runs again and can read WasClicked.
        /// </summary>
        public void FunctionToRunOnClick()
        {
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geo", "GH geometry to bake into the Rhino document", GH_ParamAccess.list);
            pManager.AddTextParameter("Keys", "K", "Attribute keys", GH_ParamAccess.list);
            pManager.AddTextParameter("Values", "V", "Attribute values", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Object ID", "ID", "GUID of each baked object", GH_ParamAccess.list);
            pManager.AddTextParameter("Status", "Stat", "Operation status message", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // If the attributes are not the button type, there is no click state to check, so the
            // solve stops with an error.
            if (this.m_attributes is not ButtonUIAttributes button)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Component not initialized");
                return;
            }

            if (!button.WasClicked)
            {
                DA.SetData(1, "Click Bake button to bake geometry");
                return;
            }
            // The flag is cleared before any input is read. A click whose inputs then fail
            // validation is used up, and another click is needed to bake.
            button.ResetClick();

            // Input variables
            var geometryList = new List<GeometryBase>();
            var keys = new List<string>();
            var values = new List<string>();

            if (!DA.GetDataList(0, geometryList)) return;
            if (!DA.GetDataList(1, keys)) return;
            if (!DA.GetDataList(2, values)) return;

            if (geometryList.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No geometry to bake.");
                DA.SetData(1, "No geometry to bake.");
                return;
            }

            // Validation: keys and values pairs must match in length
            if (keys.Count != values.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Keys and values count must match.");
                DA.SetData(1, "Keys and values count must match.");
                return;
            }

            // Create user-text attributes
            var attr = new ObjectAttributes();
            // Pairs are matched by index onto one shared attributes object, so every baked object
            // gets identical user text. A repeated key keeps its later value: keys [Type, Type]
            // with values [A, B] leave Type = B.
            for (int i = 0; i < keys.Count; i++)
            {
                attr.SetUserString(keys[i], values[i]);
            }

            // Objects go into whichever document is active at solve time.
            var doc = RhinoDoc.ActiveDoc;
            var bakedIds = new List<Guid>();

            foreach (var geo in geometryList)
            {
                if (geo == null)
                    continue; // Skip invalid geometry

                // A failed add returns Guid.Empty, which is neither listed nor counted.
                var id = doc.Objects.Add(geo, attr);
                if (id != Guid.Empty) bakedIds.Add(id);
            }

            // Redraws the views so the new objects show without waiting for another view update.
            doc.Views.Redraw();

            // The count matches the listed IDs. For example, three inputs with one null give two
            // IDs and "Baked 2 object(s)."
            DA.SetDataList(0, bakedIds);
            DA.SetData(1, $"Baked {bakedIds.Count} object(s).");
        }
        
        /// <summary>
        /// Decodes the embedded image bytes and draws them bicubically into a 25×25 bitmap. The
        /// stream and source bitmap are disposed, and the scaled bitmap passes to the caller.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using MemoryStream ms = new MemoryStream(Resources.U_Bake_With_Attributes);
                using Bitmap originalBmp = new Bitmap(ms);
                Bitmap resizedBmp = new Bitmap(25, 25);
                using (Graphics g = Graphics.FromImage(resizedBmp))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(originalBmp, 0, 0, 25, 25);
                }
                return resizedBmp;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        /// <summary>
        /// This GUID identifies the component in saved definitions, so changing it breaks existing
        /// files that use it.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("DC90190E-34A9-428A-99E6-8CA975C5649D"); }
        }
    }
}
