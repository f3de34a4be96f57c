using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using CustomUI;


namespace PluginTest.Utility {
    /// <summary>
    /// Applies one or more key–value attribute pairs to a Rhino object by GUID.
    /// </summary>
    public class Edit_Object_Attributes : GH_Component {
        /// <summary>
        /// Initializes a new instance of <see cref="Edit_Object_Attributes"/>
        /// with metadata: name, description, category, and subcategory.
        /// </summary>
        public Edit_Object_Attributes()
          : base("Edit Object Attributes", "Edit Attributes",
              "Edits object attributes key–value pairs to a referenced Rhino object", "OPlan", "Utility") { }

        /// <summary>
        /// Creates Edit_Object_Attributes buttons on the component's attributes.
        /// </summary>
        public override void CreateAttributes() {
            // The refresh button re-runs the solution so that changes made to the object outside
            // Grasshopper can be reapplied on demand.
            m_attributes = new ButtonUIAttributes(this, "Refresh", FunctionToRunOnClick, "Activate");

        }

        /// <summary>
        /// Function plays when the button is clicked.
        /// </summary>
        public void FunctionToRunOnClick() {
            ExpireSolution(true);
        }

        /// <summary>
        /// Defines the component’s input parameters:
        /// <list type="bullet">
        ///   <item><description>GUID – target Rhino object’s unique ID as a string.</description></item>
        ///   <item><description>Keys – text keys defining the object’s attribute.</description></item>
        ///   <item><description>Values – text values providing the object’s attribute data.</description></item>
        /// </list>
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddTextParameter("GUID", "ID", "Object GUID as string", GH_ParamAccess.item);
            pManager.AddTextParameter("Keys", "K", "Attribute keys", GH_ParamAccess.list);
            pManager.AddTextParameter("Values", "V", "Attribute values", GH_ParamAccess.list);
        }

        /// <summary>
        /// Defines the component’s output parameters:
        /// <list type="bullet">
        ///   <item><description>Status – a message describing the result of the update.</description></item>
        /// </list>
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddTextParameter("Status", "Stat", "Operation status message", GH_ParamAccess.item);
        }

        /// <summary>
        /// Applies key–value attributes to the specified Rhino object and outputs a status message.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA) {
            string guid = null;
            var keys = new List<string>();
            var values = new List<string>();

            // Any missing input stops the solve with no status output at all.
            if (!DA.GetData(0, ref guid)) return;
            if (!DA.GetDataList(1, keys)) return;
            if (!DA.GetDataList(2, values)) return;

            //  Parse GUID
            if (!Guid.TryParse(guid, out var objGuid)) {
                DA.SetData(0, "Invalid GUID format.");
                return;
            }

            // Keys and values are paired by index, so unequal lengths are refused before anything
            // is written.
            if (keys.Count != values.Count) {
                DA.SetData(0, "Keys and values count must match.");
                return;
            }

            // Get Rhino object by GUID
            var obj = RhinoDoc.ActiveDoc.Objects.Find(objGuid);
            if (obj == null) {
                DA.SetData(0, "Rhino object not found.");
                return;
            }

            // Modify object attributes
            ObjectAttributes attrs = obj.Attributes.Duplicate();
            bool success = false;

            for(int i = 0; i < keys.Count; i++) {
                var key = keys[i];
                var val = values[i];
                // An existing key is overwritten; a repeated key in the input keeps its last
                // value.
                attrs.SetUserString(key, val);
            }
            // All pairs are committed in one modification, so a failure leaves the object's user
            // text as it was. The true argument is the quiet flag passed to ModifyAttributes.
            success = RhinoDoc.ActiveDoc.Objects.ModifyAttributes(objGuid, attrs, true);
            DA.SetData(0, success ? "User text successfully updated." : "Failed to update object attributes.");
        }

        /// <summary>Loads 25×25 embedded icon.</summary>
        protected override Bitmap Icon {
            get {
                using (var ms = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Edit_Object_Attributes)) {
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
        public override Guid ComponentGuid => new Guid("C4B43D63-7BF6-4CFB-B964-E11CC7BEB457");
    }
}
