using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using CustomUI;

namespace PluginTest.Utility {
    /// <summary>
    /// Extracts key–value pairs from a Rhino object’s UserStrings by GUID.
    /// </summary>
    public class Extract_Object_Attributes_Upd : GH_Component {
        /// <summary>
        /// Initializes a new instance of <see cref="Extract_Object_Attributes_Upd"/>.
        /// </summary>
        public Extract_Object_Attributes_Upd()
          : base("Extract Object Attributes", "Extract Attributes",
              "Extracts object attribute key–value pairs from referenced Rhino object", "OPlan", "Utility") { }

        /// <summary>
        /// Creates Extract_Object_Attributes buttons on the component's attributes.
        /// </summary>
        public override void CreateAttributes() {
            // Both labels are "Refresh", so flipping the toggle changes no text and the button
            // acts as a plain refresh trigger.
            m_attributes = new ToggleUIAttributes(
                 this,
                 "Refresh",
                 "Refresh",
                 (bool isOn) => {
                     // The toggle state is ignored; any flip simply recomputes so the object's
                     // current user text is read again.
                     ExpireSolution(true);
                 },
                 " Activate "
             );
        }

        /// <summary>
        /// Defines the component’s input parameters:
        /// <list type="bullet">
        ///   <item><description>GUID – target Rhino object’s unique ID as a string.</description></item>
        /// </list>
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddTextParameter("GUID", "ID", "Object GUID as string", GH_ParamAccess.item);
        }

        /// <summary>
        /// Defines the component’s output parameters:
        /// <list type="bullet">
        ///   <item><description>Keys – list of attribute keys.</description></item>
        ///   <item><description>Values – list of attribute values (aligned by index).</description></item>
        ///   <item><description>Layer – full path of the layer containing the object.</description></item>
        /// </list>
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddTextParameter("Keys", "Key", "Attribute keys", GH_ParamAccess.list);
            pManager.AddTextParameter("Values", "Val", "Attribute values", GH_ParamAccess.list);
            pManager.AddTextParameter("Referenced Layer", "Ref", "Object's layer name", GH_ParamAccess.item);
        }

        /// <summary>
        /// Validates the GUID, fetches the object’s UserStrings, and populates outputs with
        /// corresponding keys, values, and the layer name.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA) {
            string guid = null;
            // A missing GUID stops the solve and leaves all outputs empty.
            if (!DA.GetData(0, ref guid)) return;

            //  Parse GUID
            if (!Guid.TryParse(guid, out var objGuid)) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid GUID format.");
                return;
            }

            // Get Rhino object by GUID
            var obj = RhinoDoc.ActiveDoc.Objects.Find(objGuid);
            if (obj == null) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Object not found.");
                return;
            }

            // Extract user text
            var keys = new List<string>();
            var values = new List<string>();
            var attrs = obj.Attributes.GetUserStrings();

            // Keys and values are appended together, so the two output lists stay aligned by
            // index.
            foreach (string key in attrs.AllKeys) {
                keys.Add(key);
                values.Add(attrs[key]);
            }

            // Layer Name
            string layer_val = "";
            var layer = RhinoDoc.ActiveDoc.Layers.FindIndex(obj.Attributes.LayerIndex);
            if (layer != null) { layer_val = layer.FullPath; }

            DA.SetDataList(0, keys);
            DA.SetDataList(1, values);
            DA.SetData(2, layer_val);
        }

        /// <summary>Loads 25×25 embedded icon.</summary>
        protected override Bitmap Icon {
            get {
                using (var ms = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Extract_Object_Attributes)) {
                    using (var original = new System.Drawing.Bitmap(ms)) {
                        Bitmap resized = new Bitmap(25, 25);
                        using (Graphics g = Graphics.FromImage(resized)) {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(original, 0, 0, 25, 25);
                        }
                        return resized;
                    }
                }
            }
        }

        /// <summary>
        /// Specifies component exposure level in Grasshopper UI.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Provides the unique GUID for the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("11CEEED2-25A0-40C5-94B7-269AC5F2594E");
    }
}
